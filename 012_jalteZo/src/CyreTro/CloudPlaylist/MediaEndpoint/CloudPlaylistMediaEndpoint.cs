using System;
using System.Threading;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    // Types of container/directory
    public enum ECloudPlaylistBrowseRoot
    {
        /// <summary>
        /// Only member, so the browse root can only be the playlists folder.
        /// </summary>
        Playlists,
    }

    public interface ICloudPlaylistMediaEndpointFactory
    {
        /// <summary>
        /// Builds the endpoint asynchronously; the result comes through aCallback and failure
        /// through aError rather than a return value.
        /// </summary>
        void Create(
            CancellationToken aCancellationToken,
            Action<ICloudPlaylistMediaEndpoint> aCallback,
            Action<Exception> aError);
    }

    /// <summary>
    /// The language strings for the symenix
    /// </summary>
    public interface ILocalisation
    {
        /// <summary>
        /// Display text for the playlist folder.
        /// </summary>
        string Playlists { get; }
    }
}
