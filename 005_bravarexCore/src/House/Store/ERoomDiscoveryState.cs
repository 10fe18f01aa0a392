/*
 * Searching is first and therefore the value of an unset state; IRoom.Udn stores these values.
 */
namespace bravarex.Core.House.Store
{
    public enum ERoomDiscoveryState
    {
        Searching,
        Discovered,
        Available,
        PartiallyAvailable,
        Undiscovered
    }
}
