/*
 * Holds one read-only service entry: an id, a display name and an image key, all set once through
 * the constructor.
 */
namespace bravarex.Core.Common.ViewModels.AddToPlaylist
{
    public class AvailableService
    {
        public AvailableService(string id, string serviceName, string serviceImageKey)
        {
            ServiceId = id;
            ServiceName = serviceName;
            ServiceImageKey = serviceImageKey;
        }

        public string ServiceId { get; }
        public string ServiceName { get; }
        public string ServiceImageKey { get; }
    }
}
