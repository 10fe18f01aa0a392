/*
 * A local device with descriptive strings, watchable association state, connection and room, async
 * Associate and Disassociate, and an async call that turns a challenge string into a response
 * string.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System.Threading.Tasks;

    using ohApp = CyreTro.Os.App;

    public interface IAssociatedLocalDevice
    {
        string ModelName { get; }
        string ManufacturerName { get; }
        string ProductId { get; }
        string ProductImageUri { get; }

        ohApp.IWatchable<ECloudAssociationState> AssociationState { get; }
        ohApp.IWatchable<bool> IsConnected { get; }

        Task Associate();
        Task Disassociate();

        Task<string> GetChallengeResponse(string challenge);
        ohApp.IWatchable<string> Room { get; }
    }
}
