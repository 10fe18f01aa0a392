/*
 * Possible states an update worker reports, from Idle through the Updating stage to its Timeout,
 * Failed or Success outcomes.
 */
namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public enum EUpdateWorkerStatus
    {
        Idle,
        Updating,
        Timeout,
        Failed,
        Success,
    }
}
