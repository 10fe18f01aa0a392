/*
 * Per-room pin watcher: supported modes, async delete, swap and set calls, and the observable
 * PinStatus and AccountPinsStatus streams, along with older watchable counts, flags and snapshots
 * that are marked obsolete in favour of those streams.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherPins
    {
        IStandardRoom Room { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        /// <summary>
        /// A read-only collection of mode strings, while the mode argument of Set is a plain
        /// string.
        /// </summary>
        IReadOnlyCollection<string> SupportedModes { get; }

        Task Delete(uint id);
        /// <summary>
        /// Each pin in the swap is given by both its index and its id.
        /// </summary>
        Task Swap(uint index1, uint id1, uint index2, uint id2);
        /// <summary>
        /// Sets a pin at an index from a mode, a type, a uri, a title, a description, a shuffle
        /// flag and an artwork uri.
        /// </summary>
        Task Set(uint index, string mode, string type, string uri, string title, string description, bool shuffle, string artworkUri);

        /// <summary>
        /// Obsolete members still compile but give warnings, and each attribute message names the
        /// member to use in its place.
        /// </summary>
        [Obsolete("Please use the 'PinStatus' property instead to ensure counts accurately reflect what pins are available.")]
        IWatchable<uint> AccountMaxCount { get; }

        [Obsolete("Please use the 'PinStatus' property instead to ensure counts accurately reflect what pins are available.")]
        uint DeviceMaxCount { get; }

        IWatchable<string> SubscribedUdn { get; }

        [Obsolete("Please use the 'AccountPinStatus' property instead to ensure values accurately reflect what account pin services are available.")]
        IWatchable<bool> CloudConnected { get; }

        [Obsolete("Please use the 'AccountPinStatus' property instead to ensure values accurately reflect what account pin services are available.")]
        IWatchable<bool> AccountPinsEnabled { get; }

        /// <summary>
        /// Delivered through IObservable, not IWatchable, so callers subscribe to it in a different
        /// way than to the obsolete members.
        /// </summary>
        IObservable<PinStatus> PinStatus { get; }

        IObservable<AccountPinStatus> AccountPinsStatus { get; }

        [Obsolete("It is up to users of this class to determin how the returned pins are used.")]
        IWatchable<uint> AccountPinCountSparse { get; }

        [Obsolete("It is up to users of this class to determin how the returned pins are used.")]
        IWatchable<uint> DevicePinCountSparse { get; }

        [Obsolete("Please use the 'PinStatus' property instead to recieve a list of pins alongside the boundries for Device and Account pins.")]
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        [Obsolete("It is up to users of this class to determin how the returned pins (via 'PinStatus') are used.")]
        IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse { get; }
    }
}
