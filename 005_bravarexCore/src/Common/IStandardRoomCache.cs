/*
 * Declares the room change kinds and an internal cache of discovered rooms. The cache publishes
 * system, room and current-room events as observables of RoomChange, with separate streams for
 * additions, removals and any change. It keeps two ordered watchable room lists and looks up a
 * single room by its id string.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Common
{
    /// <summary>
    /// A byte-backed enum naming the four change kinds.
    /// </summary>
    public enum ERoomChangeType : byte
    {
        Discovered,
        Undiscovered,
        Add,
        Remove,
    }

    /// <summary>
    /// Cache for useful information about the standard rooms we have discovered
    /// </summary>
    internal interface IStandardRoomCache
    {
        IObservable<RoomChange> WhenSystemDiscovered { get; }

        IObservable<RoomChange> WhenSystemUndiscovered { get; }

        IObservable<RoomChange> WhenSystemChangeOccurs { get; }

        IObservable<RoomChange> WhenRoomAdded { get; }

        IObservable<RoomChange> WhenRoomRemoved { get; }

        IObservable<RoomChange> WhenRoomChangeOccurs { get; }

        IObservable<RoomChange> WhenCurrentRoomAdded { get; }

        IObservable<RoomChange> WhenCurrentRoomRemoved { get; }

        IObservable<RoomChange> WhenCurrentRoomChangeOccurs { get; }

        IWatchableOrdered<IStandardRoom> RoomsList { get; }

        IWatchableOrdered<IStandardRoom> RoomsAllList { get; }

        IStandardRoom GetRoomById(string id);
    }
}
