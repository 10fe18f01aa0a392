/*
 * Turns cloud playlist models into media datums for the endpoint's browse tree: containers,
 * playlist summaries and tracks. IBrowseTreeSupport creates each datum with its identifier, and
 * tags are then added to it. The private Add overloads skip an empty string, a zero uint and a
 * null or empty list, so absent fields produce no tag. A track copies the Version tag from the
 * playlist datum passed to it, so that datum must already carry the version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyreTro.CloudPlaylist.Models;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    /// <summary>The endpoint's datums from the cloud models, under the tags CloudPlaylistDataObjectFactory reads back (empty values left out).</summary>
    public class CloudPlaylistMediaDatumFactory
    {
        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;

        public CloudPlaylistMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport)
        {
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
        }

        public IMediaDatum CreateContainerMediaDatum(IMediaDatum parent, string pathKey, string pathValue, string title)
        {
            // The identifier comes from pathKey and pathValue, and Container.Title is passed as
            // the datum's type tag.
            var datum = browseTreeSupport.CreateContainer(parent, pathKey, pathValue, tagManager.Container.Title);
            datum.Add(tagManager.Container.Title, title);
            return datum;
        }

        // A playlist the service did not return (null) gives no datum.
        public IMediaDatum CreatePlaylistSummaryMediaDatum(IMediaDatum parent, IPlaylistSummary playlistSummary)
        {
            if (playlistSummary == null)
            {
                return null;
            }

            // The playlist id's text serves both as the identifier and as the Playlist tag value.
            var datum = browseTreeSupport.CreatePlaylist(parent, playlistSummary.Id.ToString());
            datum.Add(tagManager.Playlist.Playlist, playlistSummary.Id.ToString());
            // Version, Created and LastModified are added directly, so they appear even when the
            // model holds default values. Dates use the round-trip "o" form.
            datum.Add(tagManager.Playlist.Version, playlistSummary.VersionId.ToString());
            datum.Add(tagManager.Playlist.Created, playlistSummary.Created.ToString("o"));
            datum.Add(tagManager.Playlist.LastModified, playlistSummary.Modified.ToString("o"));
            // The name is stored under both the playlist title tag and the container title tag, so
            // either reader finds it. It is skipped when empty.
            Add(datum, tagManager.Playlist.Title, playlistSummary.Name);
            Add(datum, tagManager.Container.Title, playlistSummary.Name);
            // Added directly rather than through Add, so a zero track count or duration still
            // produces a tag.
            datum.Add(tagManager.Playlist.Tracks, playlistSummary.TotalItems.ToString());
            datum.Add(tagManager.Playlist.Duration, playlistSummary.TotalDuration.ToString());
            Add(datum, tagManager.Playlist.ArtworkThumbnails, playlistSummary.ArtworkThumbnails);
            return datum;
        }

        // A track keyed by its place in the playlist (Playlist.Index), which removing and moving send back. It carries the
        // playlist's version (the last one the playlist datum was given), so a page tells the tracks of a changed playlist
        // from those it holds at the same places.
        public IMediaDatum CreateGroupedPlayableItemMediaDatum(IMediaDatum playlist, IGroupedPlayableItem groupedPlayableItem)
        {
            var item = groupedPlayableItem.PlayableItem;
            // The index is used when present, otherwise the item's own Id. For example, Index 3
            // gives identifier "3" together with a Playlist.Index tag of "3".
            var datum = browseTreeSupport.CreateTrack(playlist, groupedPlayableItem.Index?.ToString() ?? item.Id);
            if (groupedPlayableItem.Index.HasValue)
            {
                datum.Add(tagManager.Playlist.Index, groupedPlayableItem.Index.Value.ToString());
            }
            // When the playlist datum has no Version tag, the ?. yields null and Add writes
            // nothing.
            Add(datum, tagManager.Playlist.Version, playlist[tagManager.Playlist.Version]?.Values.LastOrDefault());
            Add(datum, tagManager.Audio.Grouping, groupedPlayableItem.GroupId);

            // Type is always written, as its integer value; for example, an enum value of 2 is
            // written as "2".
            datum.Add(tagManager.Audio.Type, ((int)item.Type).ToString());
            Add(datum, tagManager.Audio.Provider, item.Provider);
            Add(datum, tagManager.Audio.Title, item.Title);
            Add(datum, tagManager.Audio.Artwork, item.Artwork);
            Add(datum, tagManager.Audio.Uri, item.Uri);
            Add(datum, tagManager.Audio.Artist, item.Artist);
            Add(datum, tagManager.Audio.Composer, item.Composer);
            Add(datum, tagManager.Audio.Conductor, item.Conductor);
            Add(datum, tagManager.Audio.Genre, item.Genre);
            Add(datum, tagManager.Audio.AlbumTitle, item.AlbumTitle);
            Add(datum, tagManager.Audio.AlbumArtworkFilename, item.AlbumArtwork);
            Add(datum, tagManager.Audio.AlbumArtistName, item.AlbumArtist);
            Add(datum, tagManager.Audio.AlbumGenre, item.AlbumGenre);
            // Each Add call takes the overload that matches the field's type, so a field's empty
            // form (empty string, 0 or empty list) leaves that tag off.
            Add(datum, tagManager.Audio.Year, item.Year);
            Add(datum, tagManager.Audio.Disc, item.Disc);
            Add(datum, tagManager.Audio.Discs, item.TotalDiscs);
            Add(datum, tagManager.Audio.Track, item.Track);
            Add(datum, tagManager.Audio.Tracks, item.TotalTracks);
            Add(datum, tagManager.Audio.Channels, item.Channels);
            Add(datum, tagManager.Audio.Bitdepth, item.BitDepth);
            Add(datum, tagManager.Audio.Samplerate, item.SampleRate);
            Add(datum, tagManager.Audio.Bitrate, item.BitRate);
            Add(datum, tagManager.Audio.Duration, item.Duration);
            Add(datum, tagManager.Audio.MimeType, item.MimeType);
            Add(datum, tagManager.Audio.Work, item.Work);
            Add(datum, tagManager.Audio.Movement, item.Movement);
            Add(datum, tagManager.Radio.Show, item.Show);
            Add(datum, tagManager.Audio.Episode, item.Episode);
            Add(datum, tagManager.Audio.Episodes, item.TotalEpisodes);
            Add(datum, tagManager.Audio.Author, item.Author);
            Add(datum, tagManager.Audio.Narrator, item.Narrator);
            Add(datum, tagManager.Audio.Performer, item.Performer);
            Add(datum, tagManager.Audio.Publisher, item.Publisher);
            // DateTime.MinValue marks an unset date. Set dates use the invariant culture so the
            // text does not depend on the device locale.
            if (item.Published != DateTime.MinValue)
            {
                datum.Add(tagManager.Audio.Published, item.Published.ToString("o", CultureInfo.InvariantCulture));
            }
            Add(datum, tagManager.Audio.Website, item.Website);
            Add(datum, tagManager.Audio.Location, item.Location);
            Add(datum, tagManager.Audio.Details, item.Details);
            Add(datum, tagManager.Audio.Description, item.Description);
            Add(datum, tagManager.Audio.Rating, item.Rating);
            Add(datum, tagManager.Audio.Extensions, item.Extensions);
            return datum;
        }

        /// <summary>
        /// An empty or null string adds no tag.
        /// </summary>
        private static void Add(MediaDatum datum, ITag tag, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                datum.Add(tag, value);
            }
        }

        /// <summary>
        /// Zero is treated as absent; for example, a zero disc count adds no tag.
        /// </summary>
        private static void Add(MediaDatum datum, ITag tag, uint value)
        {
            if (value != 0)
            {
                datum.Add(tag, value.ToString());
            }
        }

        private static void Add(MediaDatum datum, ITag tag, List<string> values)
        {
            if (values != null && values.Count > 0)
            {
                // All values go into one MediaValue under a single tag rather than as separate
                // tags.
                datum.Add(tag, new MediaValue(values));
            }
        }
    }
}
