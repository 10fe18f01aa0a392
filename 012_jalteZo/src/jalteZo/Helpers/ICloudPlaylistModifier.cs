/*
 * Declares the asynchronous edit operations on cloud playlists. Each returns a response object,
 * except delete, which gives a bool. The four metadata aliases all name IMediaMetadata, so they
 * only label each parameter's role.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using IBrowsableMetadata = CyreTro.Os.App.IMediaMetadata;
using ITrackMetadata = CyreTro.Os.App.IMediaMetadata;
using IPlaylistMetadata = CyreTro.Os.App.IMediaMetadata;
using IMetadata = CyreTro.Os.App.IMediaMetadata;

namespace jalteZo.Helpers
{
    public interface ICloudPlaylistModifier : IDisposable
    {
        /// <summary>
        /// creationInformation describes the new playlist, and itemsToAdd fills it in the same
        /// call.
        /// </summary>
        Task<IPlaylistCreateResponse> CreatePlaylist(
            IPlaylistMetadata creationInformation,
            IEnumerable<IMetadata> itemsToAdd);
        Task<IPlaylistModifyResponse> ModifyPlaylist(
            IMediaDatum existingContainer,
            IPlaylistMetadata modificationInformation);
        Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum container);
        /// <summary>
        /// Reports only success or failure, not a response object.
        /// </summary>
        Task<bool> DeletePlaylist(IMediaDatum container);
        Task<IPlaylistAddResponse> AddItemsToPlaylist(
            IMediaDatum container,
            IEnumerable<IMediaMetadata> itemsToAdd);
        Task<IPlaylistAddResponse> AddItemsToPlaylist(
            IMediaDatum container,
            IEnumerable<IMediaMetadata> itemsToAdd,
            int afterIndex);
        Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(
            IMediaDatum container,
            IEnumerable<IMediaMetadata> itemsToRemove);
        /// <summary>
        /// Removes by position instead of by item metadata.
        /// </summary>
        Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(
            IMediaDatum container,
            IEnumerable<int> indexesToDelete);
        Task<IPlaylistMoveResponse> MoveItemsInPlaylist(
            IMediaDatum container,
            IEnumerable<IMediaMetadata> itemsToMove,
            int afterIndex);
    }
}
