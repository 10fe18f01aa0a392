/*
 * A device associated with the account: identifying and descriptive string properties plus an
 * async Disassociate.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System.Threading.Tasks;

    public interface IAssociatedDevice
    {
        string Id { get; }
        string SerialNumber { get; }
        string Name { get; }
        string ModelName { get; }
        string ManufacturerName { get; }
        string ProductImageUri { get; }
        string DeviceType { get; }

        Task Disassociate();
    }
}
