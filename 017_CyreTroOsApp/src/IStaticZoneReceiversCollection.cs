
/*
 * Internal calls that add or remove a pairing of a device and a room, each returning a bool.
 */
namespace CyreTro.Os.App
{
    internal interface IStaticZoneReceiversCollection
    {
        bool AddStaticZoneReceiver(IDevice device, IStandardRoom room);
        bool RemoveStaticZoneReceiver(IDevice device, IStandardRoom room);
    }
}
