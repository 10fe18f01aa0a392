/*
 * Exposes playlist editing for the cloud playlist endpoint: listing available playlists goes
 * through the client directly, while the add, clear, create, delete, modify, move and remove calls
 * pass straight to the playlist modifier. Listing runs under a token linked to both the caller's
 * token and a manager-wide source, so Dispose cancels any listing still in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.CloudPlaylist.Clients;
using CyreTro.CloudPlaylist.Models;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using ixsaTor = CyreTro.CloudPlaylist.Models;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    class CloudPlaylistPlaylistManager : IMediaEndpointPlaylists
    {
        /// <summary>
        /// Largest chunk requested from ReadChunked when GetAvailablePlaylists reads the playlist
        /// list, so summaries arrive at most 50 per read.
        /// </summary>
        private const uint kPresentationMaxChunkSize = 50;

        private readonly CloudPlaylistClient client;
        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;
        private readonly jalteZo.Helpers.ICloudPlaylistModifier playlistModifier;
        private readonly CloudPlaylistMediaDatumFactory datumFactory;
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Created already cancelled and shared by all instances, since a cancelled token carries
        /// no per-instance state.
        /// </summary>
        private static readonly CancellationToken kPreCanceledToken = new CancellationToken(true);

        public CloudPlaylistPlaylistManager(
            CloudPlaylistClient client,
            ITagManager tagManager,
            IBrowseTreeSupport browseTreeSupport,
            CloudPlaylistMediaDatumFactory datumFactory,
            jalteZo.Helpers.ICloudPlaylistModifier playlistModifier
            )
        {
            this.client = client;
            this.tagManager = tagManager;
            this.datumFactory = datumFactory;
            this.playlistModifier = playlistModifier;
            this.browseTreeSupport = browseTreeSupport;
            cancellationTokenSource = new CancellationTokenSource();
        }

        public string ServiceId { get { return CloudPlaylistMediaEndpoint.kId; } }

        public async Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // Cancelling either the caller's token or the manager stops the request; the linked
            // source is disposed only after both awaited reads finish.
            using (var requestTokenSource = CreateLinkedTokenSource(cancellationToken))
            {
                // Both the client call and the chunked read use the linked token, and each summary
                // becomes a datum with no parent.
                return new List<IMediaDatum>((await (await client.GetPlaylists(requestTokenSource.Token))
                    .ReadChunked(kPresentationMaxChunkSize, requestTokenSource.Token))
                    .Select((x) => datumFactory.CreatePlaylistSummaryMediaDatum(null, x)));
            }
        }

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            return playlistModifier.AddItemsToPlaylist(playlist, itemsToAdd);
        }

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            return playlistModifier.AddItemsToPlaylist(playlist, itemsToAdd, afterIndex);
        }


        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            return playlistModifier.ClearPlaylist(playlist);
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            // Passes an empty item list, so the playlist is created without items.
            return playlistModifier.CreatePlaylist(creationInformation, new IMediaMetadata[0]);
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            return playlistModifier.CreatePlaylist(creationInformation, itemsToAdd);
        }

        public Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            return playlistModifier.DeletePlaylist(playlist);
        }

        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            return playlistModifier.ModifyPlaylist(playlist, modificationInformation);
        }

        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            return playlistModifier.MoveItemsInPlaylist(playlist,itemsToMove, afterIndex);
        }

        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            return playlistModifier.RemoveItemsFromPlaylist(playlist, itemsToRemove);
        }

        private CancellationTokenSource CreateLinkedTokenSource(CancellationToken requestToken)
        {
            // Dispose also disposes the source, and reading Token from a disposed source throws
            // ObjectDisposedException, so once cancellation is seen the pre-cancelled token is
            // linked instead and later requests start out cancelled.
            var tokenToUse = cancellationTokenSource.IsCancellationRequested ? kPreCanceledToken : cancellationTokenSource.Token;
            return CancellationTokenSource.CreateLinkedTokenSource(requestToken, tokenToUse);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancel comes before Dispose so linked request sources still open observe the
                // cancellation.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }
        }
    }
}
