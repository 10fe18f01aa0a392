/*
 * Per-room watcher that sorts topology sources into separate watchable groups: invisible,
 * configured, unconfigured, configured followed by unconfigured, and invisible external sources,
 * alongside the room and its active and enabled flags.
 */
using System.Collections.Generic;


namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherExternal
    {
        IStandardRoom Room { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        IWatchable<IEnumerable<ITopologySource>> Invisible { get; }
        IWatchable<IEnumerable<ITopologySource>> Configured { get; }
        IWatchable<IEnumerable<ITopologySource>> Unconfigured { get; }
        IWatchable<IEnumerable<ITopologySource>> ConfiguredFollowedByUnconfigured { get; }
        IWatchable<IEnumerable<ITopologySource>> InvisibleExternalSources { get; }
    }
}
