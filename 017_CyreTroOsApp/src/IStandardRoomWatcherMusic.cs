
/*
 * Per-room music watcher: active and enabled flags, a playlist writer for edits, a watchable
 * preset snapshot, repeat and shuffle with setters, a current info index, an id and the transport
 * state.
 */
namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherMusic
    {
        IStandardRoom Room { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        IStandardPlaylistWriter PlaylistWriter { get; }

        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        string ProtocolInfo { get; }
        IWatchable<bool> Repeat { get; }
        void SetRepeat(bool aValue);
        IWatchable<bool> Shuffle { get; }
        void SetShuffle(bool aValue);

        /// <summary>
        /// Signed int, unlike the unsigned Id, so it can hold negative values.
        /// </summary>
        IWatchable<int> InfoCurrentIndex { get; }

        IWatchable<uint> Id { get; }
        IWatchable<string> TransportState { get; }
    }
}
