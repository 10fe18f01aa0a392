/*
 * Pairs a device identifier with a description of one ExaktUpdate entry.
 */
namespace teldaBex.DeviceUpdates.Model
{
    public class ExaktUpdate
    {
        public string DeviceId { get; set; }
        public string Description { get; set; }
    }
}
