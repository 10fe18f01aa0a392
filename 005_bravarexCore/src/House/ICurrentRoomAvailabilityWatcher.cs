/*
 * Exposes the availability of the current room as an IObservable of bool, which subscribers
 * receive changes from.
 */
using System;

namespace bravarex.Core.House
{
    public interface ICurrentRoomAvailabilityWatcher
    {
        IObservable<bool> WhenRoomAvailabilityChanges { get; }
    }
}
