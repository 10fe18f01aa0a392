/*
 * Reads and edits playlists on top of QobuzClient. Listing, track and search calls pass
 * GetSnapshot a deferred request builder and a selector, so the snapshot can rebuild the same
 * request for later pages. Edits build a RestRequest by hand and execute it directly rather than
 * through ProcessResponse. They then map the response to its WasSuccess flag, or to the returned
 * Playlist for creation. Only the user-playlist listing and the edit methods call
 * CheckAuthentication; the track, search and featured queries run without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.Client
{
	internal class QobuzPlaylistClient : QobuzClient, IQobuzPlaylistClient
	{
		public QobuzPlaylistClient(QobuzSession aQobuzSession) :
			base(aQobuzSession)
		{

		}

		/// <summary>
		/// The method group is passed, not its result, so each page fetch asks the factory for a
		/// fresh request.
		/// </summary>
		public Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken cancellationToken)
		{
			CheckAuthentication();
			return GetSnapshot<UserPlaylistsResponse, Playlist, IPlaylist>(requestFactory.GetUserPlaylists, d => d.Playlists, cancellationToken);
		}

		public Task<ISnapshot<ITrack>> GetPlaylistTracks(string playlistId, CancellationToken cancellationToken)
		{
			// The lambda captures playlistId, so later page fetches query the same playlist.
			return GetSnapshot<PlaylistTracklistResponse, Track, ITrack>(() => requestFactory.GetPlaylistTracks(playlistId), d => d.Tracks, cancellationToken);
		}

		public Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, CancellationToken cancellationToken)
		{
			// Builds a new GET on catalog/search on each call, with type fixed to playlists to
			// match the Playlists selector.
			return GetSnapshot<SearchResult, Playlist, IPlaylist>(() => RestRequest.Get()
											 .WithUrl("catalog/search")
											 .AddQueryString("query", query)
											 .AddQueryString("type", "playlists"),
													aSearchResult => aSearchResult.Playlists,
													cancellationToken);
		}

		public Task<ISnapshot<IPlaylist>> GetFeaturedPlaylists(string slug, CancellationToken cancellationToken)
		{
			return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylists(slug), r => r.Playlists, cancellationToken);
		}

		/// <summary>
		/// Uses the same response type and selector as the featured listing; only the factory
		/// method and its extra genre argument differ.
		/// </summary>
		public Task<ISnapshot<IPlaylist>> GetPlaylistsByGenre(string featuredSlug, string genreId, CancellationToken cancellationToken)
		{
			return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylistsByGenre(featuredSlug, genreId), r => r.Playlists, cancellationToken);
		}

		/// <summary>
		/// Requires a non-empty name and at least one track ID, and leaves out a null or empty
		/// description. The response status is not checked, so the task yields whatever Data was
		/// deserialized as a Playlist.
		/// </summary>
		public Task<IPlaylist> CreatePlaylist(string playlistName, CancellationToken cancellationToken, string description = null, IReadOnlyList<string> trackIDs = null)
		{
			Do.Assert(!String.IsNullOrEmpty(playlistName), "Empty playlist name");
			// A null list counts as zero tracks, which the next assertion rejects.
			int tracksCount = (trackIDs == null) ? 0 : trackIDs.Count;
			Do.Assert(tracksCount > 0, "Either an initial album ID or list of track IDs must be provided");

			CheckAuthentication();

			var request = RestRequest.Post()
									.WithUrl("playlist/create")
									.AddQueryString("name", playlistName);

			if (!String.IsNullOrEmpty(description))
				request.AddQueryString("description", description);
			
			// Track IDs are sent as one comma-separated value, e.g. ["11", "22"] becomes "11,22".
			request.AddQueryString("track_ids", String.Join(",", trackIDs));
			
			// A cancelled request leaves the returned task cancelled; a failed one passes its error
			// on.
			return ExecuteRequest<Playlist>(request, cancellationToken).ContinueWith<IPlaylist>(t => t.GetAwaiter().GetResult().Data, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);;
		}

		public Task<bool> DeletePlaylist(IPlaylist playlist, CancellationToken cancellationToken)
		{
			// UInt32.Parse throws synchronously, before any request is made: ArgumentNullException
			// on a null playlist or Id, FormatException on a non-numeric Id.
			return DeletePlaylist(UInt32.Parse(playlist?.Id), cancellationToken);
		}

		public Task<bool> DeletePlaylist(uint playlistId, CancellationToken cancellationToken)
		{
			CheckAuthentication();

			var request = RestRequest.Get()
									.WithUrl("playlist/delete")
									.AddQueryString("playlist_id", playlistId);

			// If the token is cancelled before the continuation runs, the returned task is
			// cancelled. Otherwise a failed request rethrows its exception, and a completed one
			// yields WasSuccess.
			return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> AddTracksToPlaylist(uint playlistId, IReadOnlyList<string> trackIds, CancellationToken cancellationToken)
		{
			Do.Assert((trackIds != null) && (trackIds.Count > 0), "No tracks to add.");
			CheckAuthentication();

			// A single ID is sent as is and several are comma-joined, e.g. ["7", "9"] gives "7,9".
			var trackIdsString = (trackIds.Count == 1) ? trackIds[0] : String.Join(",", trackIds);

			var request = RestRequest.Get()
									 .WithUrl("playlist/addTracks")
									 .AddQueryString("playlist_id", playlistId)
									 .AddQueryString("track_ids", trackIdsString);
					
			return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> RemoveTracksFromPlaylist(uint playlistId, IReadOnlyList<string> trackIds, CancellationToken cancellationToken)
		{
			Do.Assert((trackIds != null) && (trackIds.Count > 0), "No tracks to add");
			CheckAuthentication();

			var trackIdsString = (trackIds.Count == 1) ? trackIds[0] : String.Join(",", trackIds);

			// Removal uses POST and the playlist_track_ids parameter, whereas adding uses GET and
			// track_ids.
			var request = RestRequest.Post()
									 .WithUrl("playlist/deleteTracks")
									 .AddQueryString("playlist_id", playlistId)
									 .AddQueryString("playlist_track_ids", trackIdsString);

			return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> MoveTracksWithinPlaylist(uint playlistId, IReadOnlyList<string> trackIds, uint insertAfter, CancellationToken cancellationToken)
		{
			Do.Assert((trackIds != null) && (trackIds.Count > 0), "No tracks to move");
			CheckAuthentication();

			var trackIdsString = (trackIds.Count == 1) ? trackIds[0] : String.Join(",", trackIds);

			// Sent as insert_before, the value is insertAfter plus 2, so insertAfter 3 sends 5. In
			// the default unchecked context, uint.MaxValue wraps to 1.
			uint placeAfter = insertAfter + 2;
			var request = RestRequest.Post()
				.WithUrl("playlist/updateTracksPosition")
				.AddQueryString("playlist_id", playlistId)
				.AddQueryString("playlist_track_ids", trackIdsString)
				.AddQueryString("insert_before", placeAfter);

			return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}

		public Task<bool> UpdatePlaylistMetadata(uint playlistId, CancellationToken cancellationToken, string name = null, string description = null)
		{
			CheckAuthentication();

			var request = RestRequest.Post()
			                         .WithUrl("playlist/update")
			                         .AddQueryString("playlist_id", playlistId);

			// Null or empty values are omitted, so this method cannot set an empty name or
			// description. With both omitted, only playlist_id is sent.
			if (!string.IsNullOrEmpty(name))
				request.AddQueryString("name", name);

			if (!string.IsNullOrEmpty(description))
				request.AddQueryString("description", description);
	
			return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
		}
	}
}
