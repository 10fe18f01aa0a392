/*
 * Exposes a watchable sequence of associated devices and a CheckNow trigger.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System.Collections.Generic;

    using ohApp = CyreTro.Os.App;

    public interface IAssociatedDevicesListener
    {
        ohApp.IWatchable<IEnumerable<IAssociatedDevice>> Devices { get; }

        void CheckNow();
    }
}
