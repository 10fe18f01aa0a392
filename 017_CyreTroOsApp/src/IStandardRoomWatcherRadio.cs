
namespace CyreTro.Os.App
{
    /// <summary>
    /// Radio for a room, with the room's name and its active and enabled flags.
    /// </summary>
    public interface IStandardRoomWatcherRadio
    {
        IStandardRoom Room { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        //NOTE: Contains the ID of the provider that owns the radio station in the user's library.
        // Can be empty.
        IWatchable<string> ProviderName { get; }

        //NOTE: Contains Liked stations in the user's library.
        // Can be empty.
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
    }
}
