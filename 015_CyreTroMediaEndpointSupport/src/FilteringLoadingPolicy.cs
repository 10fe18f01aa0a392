/*
 * Wraps another snapshot loading policy and narrows its results to datums whose text tags contain
 * the current filter term. Callers set the term through Filter, which reports whether a reload is
 * needed, and then load again. The term is read when the inner load finishes, not when loading
 * starts. Matching is a case-insensitive substring test over album, artist, track title and
 * composer, plus playlist name and description for playlist datums, and it stops at the first
 * field that matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class FilteringLoadingPolicy : ISnapshotContentLoadingPolicy<IMediaDatum>
    {
        private readonly ITagManager tagManager;
        private readonly ISnapshotContentLoadingPolicy<IMediaDatum> loadingPolicy;

        public FilteringLoadingPolicy(ISnapshotContentLoadingPolicy<IMediaDatum> loadingPolicy, ITagManager tagManager)
        {
            this.tagManager = tagManager;
            this.loadingPolicy = loadingPolicy;
            CurrentFilterTerm = string.Empty;
        }

        public string CurrentFilterTerm { get; private set; }

        /// <summary>
        /// Null and empty count as the same term. For example, with the term "rock", Filter("rock")
        /// returns false, Filter("") returns true and clears the term, and a later Filter(null)
        /// returns false. Calling Filter(null) on a non-empty term stores null, which ApplyFilter
        /// also treats as no filter.
        /// </summary>
        public bool Filter(string query)
        {
            var currentTermIsNullOrEmpty = string.IsNullOrEmpty(CurrentFilterTerm);
            var queryIsNullOrEmpty = string.IsNullOrEmpty(query);

            // If both the current query and new one are null or empty, or they are
            // equal, then return false as no re-loading is required.
            if ((currentTermIsNullOrEmpty && queryIsNullOrEmpty) || CurrentFilterTerm == query)
            {
                return false;
            }

            CurrentFilterTerm = query;
            return true;
        }

        public Task<IEnumerable<IMediaDatum>> LoadSnapshotContents(IWatchableSnapshot<IMediaDatum> items, CancellationToken token)
        {
            // With NotOnCanceled, a cancelled inner load leaves this continuation cancelled, so
            // the returned task ends cancelled too.
            return loadingPolicy.LoadSnapshotContents(items, token)
                .ContinueWith((t) =>
                {
                    if (t.IsFaulted)
                    {
                        // Rethrows the innermost exception, so the returned task faults with that
                        // exception rather than a nested AggregateException.
                        throw t.Exception.GetBaseException();
                    }

                    return ApplyFilter(t.Result);
                }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        private IEnumerable<IMediaDatum> ApplyFilter(IEnumerable<IMediaDatum> items)
        {
            // No filter, so just return all the items as-is.
            if(string.IsNullOrEmpty(CurrentFilterTerm))
            {
                // The unfiltered sequence is passed through without being copied, while a filtered
                // result is materialized with ToList.
                return items;
            }

            // The term is lower-cased and trimmed once here. A term of only spaces trims to empty,
            // and every non-null field value contains an empty string.
            var queryLowered = CurrentFilterTerm.ToLowerInvariant().Trim();
            return items.Where(x => MatchesFilter(x, tagManager, queryLowered)).ToList();
        }

        private bool MatchesFilter(IMediaDatum datum, ITagManager tagManager, string query)
        {
            if (datum == null)
            {
                return false;
            }

            return AlbumNameMatches(datum, tagManager, query)
                || ArtistNameMatches(datum, tagManager, query)
                || TrackNameMatches(datum, tagManager, query)
                || ComposerMatches(datum, tagManager, query)
                || PlaylistNameMatches(datum, tagManager, query)
                || PlaylistDescriptionMatches(datum, tagManager, query);
        }

        private static bool AlbumNameMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            // The Album tag value wins over AlbumTitle when both are present.
            var albumName = datum[tagManager.Audio.Album]?.Value ?? datum[tagManager.Audio.AlbumTitle]?.Value;

            // Some datums (like albums) don't provide an album name themselves, and depend on other
            // tags/values inside the actual datum. In this case checking for the album's title if the datum is an album datum.
            if (albumName == null && datum.Type.Count() > 0 && datum.Type.First() == tagManager.Audio.Album)
            {
                albumName = datum[tagManager.Audio.Title]?.Value;
            }
            // A missing name makes the comparison null == true, which is false.
            return albumName?.ToLowerInvariant()?.Contains(query) == true;
        }

        private static bool ArtistNameMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            var artistName = datum[tagManager.Audio.Artist]?.Value ?? datum[tagManager.Audio.AlbumArtistName]?.Value;

            if (artistName == null && 
                datum.Type.Count() > 0 && datum.Type.First() == tagManager.Audio.Artist)
            {
                artistName = datum[tagManager.Audio.Title]?.Value;
            }
            
            return artistName?.ToLowerInvariant()?.Contains(query) == true;
        }

        private static bool TrackNameMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            // Datums with no type, or whose first type is Track, are tested by title. Other datums
            // get an empty name, which cannot contain a non-empty query.
            var trackName = datum.Type.Count() == 0 || datum.Type.First() == tagManager.Audio.Track ? datum[tagManager.Audio.Title]?.Value : string.Empty;

            return trackName?.ToLowerInvariant()?.Contains(query) == true;
        }

        private static bool ComposerMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            var composer = datum[tagManager.Audio.Composer]?.Value;

            if (composer == null)
            {
                return false;
            }

            return composer.ToLowerInvariant().Contains(query);
        }

        private static bool PlaylistNameMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            if (!IsDatumPlaylist(datum, tagManager))
            {
                return false;
            }

            // Tries the playlist-specific title first, then the playlist Title tag, then the audio
            // Title.
            var title = datum[tagManager.Playlist.PlaylistTitle]?.Value ?? datum[tagManager.Playlist.Title]?.Value ?? datum[tagManager.Audio.Title]?.Value;
            return title?.ToLowerInvariant()?.Contains(query) == true;
        }

        private static bool PlaylistDescriptionMatches(IMediaDatum datum, ITagManager tagManager, string query)
        {
            if (!IsDatumPlaylist(datum, tagManager))
            {
                return false;
            }

            var description = datum[tagManager.Audio.Description]?.Value;
            if (description == null)
            {
                return false;
            }

            return description.ToLowerInvariant().Contains(query);
        }

        /// <summary>
        /// Only the first type tag decides, and a datum without types is never a playlist.
        /// </summary>
        private static bool IsDatumPlaylist(IMediaDatum datum, ITagManager tagManager)
        {
            if (datum.Type.Count() == 0)
            {
                return false;
            }

            var firstTag = datum.Type.First();
            return firstTag == tagManager.Audio.Playlist || firstTag == tagManager.Playlist.Playlist || firstTag == tagManager.Playlist.PlaylistTitle;
        }
    }
}
