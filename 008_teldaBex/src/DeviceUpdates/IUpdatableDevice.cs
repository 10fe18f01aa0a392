/*
 * Public update contract for a device: mode flags, watchable support, executor state, job message,
 * check status and update information, and one asynchronous update call that returns an
 * EUpdateStatus. EDeviceUpdateType chooses between a standard update and a recovery.
 */
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceUpdates.Components;
using teldaBex.DeviceUpdates.Model;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public enum EDeviceUpdateType
    {
        StandardUpdate,
        Recover
    }

    public interface IUpdatableDevice : IProduct
    {
        /// <summary>
        /// Plain bools rather than watchables, so callers read these flags but get no change
        /// notification.
        /// </summary>
        bool IsInMain { get; }
        bool IsInFallback { get; }
        
        IWatchable<bool> SupportsUpdating { get; }
        IWatchable<bool> ExecutorRunning { get; }

        IWatchable<string> UpdateJobMessage { get; }
        IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get; }
        IWatchable<IUpdateInformation> UpdateInformation { get; }
        
        Task<EUpdateStatus> UpdateDevice(EDeviceUpdateType updateType);
    }
}
