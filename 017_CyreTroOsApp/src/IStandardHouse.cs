using System;
using System.Collections.Generic;


namespace CyreTro.Os.App
{
    /// <summary>
    /// Room, sender and topology views for the whole house; Rooms, RoomsAvailable and RoomsAll are
    /// separate lists that differ in which rooms they include and how they sort.
    /// </summary>
    public interface IStandardHouse
    {
        // Returns a list of StandardRooms, ordered by name, with the available and selected rooms ahead of unavailable and unselected rooms.
        IWatchableOrdered<IStandardRoom> Rooms { get; }

        // Returns a list of availalbe StandardRooms, ordered by name.
        IWatchableOrdered<IStandardRoom> RoomsAvailable { get; }

        // Returns a list of all StandardRooms, ordered by name.
        IWatchableOrdered<IStandardRoom> RoomsAll { get; }

        // Returns a list of managed senders, indexed by udn.
        IWatchableOrdered<IProxySender> Senders { get; }

        // Returns a list of all of the room host topology registrations, indexed by the IRoom for managed rooms.
        IWatchable<IEnumerable<ITopologyRegistration>> Registrations { get; }

        // Returns 'true' if the house has multiple rooms.
        IWatchable<Boolean> HasMultiroom { get; }

        // Returns access to the house wide network object.
        ITopologyNetwork Network { get; }
    }
}
