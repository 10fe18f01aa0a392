/*
 * Static helpers that turn a sequence of media datums into a new list ordered by one tag. Text
 * keys (album, artist, track title, playlist name) sort ascending. Date keys (release, favourited,
 * purchase, playlist created and last modified) go through one shared descending sort, which
 * parses each tag value as Unix seconds or as a date string. All methods share one TagManager and
 * materialize the result with ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public static class ContentSorters
    {
        private static readonly ITagManager tagManager = new TagManager();

        public static IReadOnlyList<IMediaDatum> OrderByDateReleased(IEnumerable<IMediaDatum> items)
        {
            return OrderByDescendingDateTag(items, tagManager.Audio.Published);
        }

        public static IReadOnlyList<IMediaDatum> OrderByDateAdded(IEnumerable<IMediaDatum> items)
        {
            return OrderByDescendingDateTag(items, tagManager.Audio.FavouritedAt);
        }

        public static IReadOnlyList<IMediaDatum> OrderByAlbum(IEnumerable<IMediaDatum> items)
        {
            // OrderBy is stable, so items with equal keys keep their input order.
            return items.OrderBy(datum => 
            {
                var album = datum[tagManager.Audio.AlbumTitle]?.Value;
                // A missing album title yields a null key. The default string comparer places null
                // before every other string, so such items come first.
                Do.DebugAssert(!string.IsNullOrEmpty(album), "Datum does not contain an album title value");

                return album;
            }).ToList();
        }

        public static IReadOnlyList<IMediaDatum> OrderByArtist(IEnumerable<IMediaDatum> items)
        {
            return items.OrderBy(datum =>
            {
                // Falls back to the album artist name when the datum has no Artist tag value.
                var artist = datum[tagManager.Audio.Artist]?.Value ?? datum[tagManager.Audio.AlbumArtistName]?.Value;
                Do.DebugAssert(!string.IsNullOrEmpty(artist), "Datum does not contain an artist value");

                return artist;
            }).ToList();
        }

        public static IReadOnlyList<IMediaDatum> OrderByTrack(IEnumerable<IMediaDatum> items)
        {
            return items.OrderBy(datum => 
            {
                var title = datum[tagManager.Audio.Title]?.Value;
                Do.DebugAssert(!string.IsNullOrEmpty(title), "Datum does not contain an title value");

                return title;
            }).ToList();
        }

        public static IReadOnlyList<IMediaDatum> OrderByPlaylistName(IEnumerable<IMediaDatum> items)
        {
            return items.OrderBy(datum => 
            {
                var title = datum[tagManager.Playlist.Title]?.Value;
                Do.DebugAssert(!string.IsNullOrEmpty(title), "Datum does not contain a playlist name value");

                return title;
            }).ToList();
        }

        public static IReadOnlyList<IMediaDatum> OrderByPurchaseDate(IEnumerable<IMediaDatum> items)
        {
            return OrderByDescendingDateTag(items, tagManager.Audio.PurchasedAt);
        }

        public static IReadOnlyList<IMediaDatum> OrderByPlaylistDateCreated(IEnumerable<IMediaDatum> items)
        {
            return OrderByDescendingDateTag(items, tagManager.Playlist.Created);
        }

        public static IReadOnlyList<IMediaDatum> OrderByPlaylistLastModified(IEnumerable<IMediaDatum> items)
        {
            return OrderByDescendingDateTag(items, tagManager.Playlist.LastModified);
        }

        /// <summary>
        /// Sorts newest first. Each key is tried as an integer of Unix seconds, then as a date/time
        /// string. For example, values "200" and "100" become epoch offsets of 200 and 100 seconds,
        /// so "200" is placed first.
        /// </summary>
        private static IReadOnlyList<IMediaDatum> OrderByDescendingDateTag(IEnumerable<IMediaDatum> items, ITag tag)
        {
            return items.OrderByDescending(datum => 
            {
                var value = datum[tag]?.Value;
                int intValue;
                // A number outside the int range fails this parse and falls through to the
                // date-string attempt.
                if (int.TryParse(value, out intValue))
                {
                    return DateTimeOffset.FromUnixTimeSeconds(intValue);
                }
                DateTimeOffset dateTimeValue;
                // This overload parses with the current culture's formats, so the same text can
                // give different results under different cultures.
                if (DateTimeOffset.TryParse(value, out dateTimeValue))
                {
                    return dateTimeValue;    
                }
                
                // A missing tag gives a null value, which fails both parses and reaches this
                // point.
                Do.DebugAssert("Date/time could not be discerned from the tag value");
                
                // Sort to "end" as we can't determine a valid date time.
                return DateTimeOffset.MinValue;
            }).ToList();
        }
    }
}
