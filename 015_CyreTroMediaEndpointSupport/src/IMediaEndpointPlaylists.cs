using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Defines a contract for an <see cref="IMediaServer"/> that supports generic playlist creation and management.
    /// </summary>
    public interface IMediaEndpointPlaylists
    {
        /// <summary>
        /// Gets the service identifier for this provider instance. This value is used to identify playlists from
        /// other services. This value should not contain an ampersand.
        /// </summary>
        /// <remarks>
        /// If an <see cref="IMediaServer"/> supports a proprietary playlist extension, it may return the value of<see cref="IMediaServer.Id"/>
        /// if it does not additionally support another service. This means that all playlists will funnel into the
        /// send off to the server to be processed, while items that the server does not know about will still
        /// be added to rendererable playlists.
        /// </remarks>
        string ServiceId { get; }

        /// <summary>
        /// Retrieves the available <see cref="IMediaDatum"/> instances that could accept the provided metadata
        /// without collision. Results are sorted by time via descending order.
        /// </summary>
        /// <param name="itemToAdd">The item that needs to be searched for a home.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that gives us the ability to terminate execution.</param>
        /// <returns>A read only list of <see cref="IMediaDatum"/> instances that are known to be suitable for the provided metadata.</returns>
        Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken);

        /// <summary>
        /// Creates a playlist that is empty.
        /// </summary>
        /// <param name="creationInformation">The information to create the playlist with.</param>
        /// <returns>The playlist that was created.</returns>
        Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation);

        /// <summary>
        /// Creates a playlist with items.
        /// </summary>
        /// <param name="creationInformation">The information to create the playlist with.</param>
        /// <param name="itemsToAdd">
        /// A list of items to populate this playlist with. These should be tracks - enforced by the UI.
        /// </param>
        /// <returns>The playlist that was created.</returns>
        Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd);

        /// <summary>
        /// Modifies the metadata of the target <see cref="IMediaDatum"/> instance to fit the new name and
        /// description as provided in the <paramref name="modificationInformation"/> parameter. If one of the fields
        /// of the metadata is null, the value in the playlist will not be modified.
        /// </summary>
        /// <param name="playlist">The playlist to modify.</param>
        /// <param name="modificationInformation">The new name and description for the playlist. Only Name and Description are used.</param>
        /// <remarks>The it is not guaranteed that this method be reflected in other handles to the same playlist.</remarks>
        /// <returns>The item that was modified.</returns>
        Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation);

        /// <summary>
        /// Empties a playlist. If this method is never called before <see cref="DeletePlaylist"/>, services that
        /// are database backend oriented will not call "deletable", as databases are often cascaded, and
        /// this is expected behaviour.
        /// </summary>
        /// <param name="playlist">The playlist to remove items from.</param>
        /// <remarks>The playlist returned will likely be completely default instances contained in it.</remarks>
        /// <returns>
        /// The playlist that was cleared, with all fields except name and description populated with default values.
        /// </returns>
        Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist);

        /// <summary>
        /// Deletes a playlist. If succeeds (on no errors), the play list is deleted.
        /// </summary>
        /// <remarks>This method should be idempotent.</remarks>
        /// <param name="playlist">The playlist to delete.</param>
        /// <returns>True if there were no errors, false if there were.</returns>
        Task<bool> DeletePlaylist(IMediaDatum playlist);

        /// <summary>
        /// Adds items to the end of the playlist.
        /// </summary>
        /// <param name="playlist">The playlist to modify.</param>
        /// <param name="itemsToAdd">The items to add to the end of the playlist.</param>
        /// <returns>The playlist with items added to it.</returns>
        Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd);

        /// <summary>
        /// Adds items in after a specific index. In the event that the server does not support inserting in the
        /// middle of the playlist, the specific index may be ignored.
        /// </summary>
        /// <param name="playlist">The playlist to modify.</param>
        /// <param name="itemsToAdd">The items to add to the end of the playlist.</param>
        /// <param name="afterIndex">
        /// The index to add an item after. For instance, passing 0 here will insert items at the 1st index.
        /// </param>
        /// <returns>The playlist with items added to it.</returns>
        Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex);

        /// <summary>
        /// Removes items from the playlist.
        /// </summary>
        /// <param name="playlist">The playlist to remove items from.</param>
        /// <param name="itemsToRemove">The items to remove from the playlist.</param>
        /// <returns>The playlist with items removed from it.</returns>
        Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove);

        /// <summary>
        /// Moves items around in the playlist. This method will move the collection provided into place as the
        /// collection, after the index specifified. Note that if this server/provider does not explicitly
        /// support this method, it may throw a <see cref="System.NotImplementedException"/>.
        /// </summary>
        /// <param name="playlist">The playlist to move items in.</param>
        /// <param name="itemsToMove">The items to move in new order.</param>
        /// <param name="afterIndex">The index to move these items after.</param>
        /// <returns>The playlist with the new order, or the old embedded in a proxy class.</returns>
        Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex);
    }
}
