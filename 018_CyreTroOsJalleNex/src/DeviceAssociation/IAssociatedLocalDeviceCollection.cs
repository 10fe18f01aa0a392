/*
 * Exposes the local devices as one watchable sequence that observers can follow.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System.Collections.Generic;

    using ohApp = CyreTro.Os.App;

    public interface IAssociatedLocalDeviceCollection
    {
        ohApp.IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices { get; }
    }
}
