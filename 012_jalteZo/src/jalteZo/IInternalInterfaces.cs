using CyreTro.Os.App;
using System;

namespace jalteZo
{
    /// <summary>
    /// Our change notification interface.
    /// </summary>
    public interface ICloudPlaylistChangeWatcher
    {
        /// <summary>
        /// Raised when our cloud playlists have changed.
        /// </summary>
        IObservable<EventArgs> WhenCloudPlaylistsChange { get; }
    }

    /// <summary>
    /// Our internal change notification interface.
    /// </summary>
    internal interface IManualTriggeredCloudPlaylistWatcher : ICloudPlaylistChangeWatcher
    {
        /// <summary>
        /// Signals that our cloud playlists have changed.
        /// </summary>
        void SignalChange();
    }
}
