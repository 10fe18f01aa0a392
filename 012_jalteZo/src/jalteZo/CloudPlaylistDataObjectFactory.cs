/*
 * Turns tag-keyed media metadata into playlist model objects. The injected tag manager supplies
 * the tag keys. Each Create method looks a key up on the datum and skips it when the lookup
 * returns null. Otherwise it copies the text as-is, parses it as a number, GUID or date, or copies
 * all the tag's values into a list. Grouped items reuse the single-item mapping and then add an
 * index and a group, and the list builders run the per-item methods over a sequence in order.
 * CreateIndexList then reads back only the indexes that the grouped mapping managed to parse.
 */
namespace jalteZo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyreTro.CloudPlaylist.Models;
    using CyreTro.Os.App;

    /// <summary>
    /// Builds pritara models from tagged media metadata. Every tag is optional: a missing
    /// tag or one whose text does not parse leaves the model property at its default instead of
    /// throwing.
    /// </summary>
    public class CloudPlaylistDataObjectFactory
    {
        /// <summary>
        /// Source of every tag key these methods look up; it is read on each lookup and never
        /// replaced after construction.
        /// </summary>
        private readonly ITagManager tagManager;

        /// <summary>
        /// Stores the tag manager as given, with no null check; a null here only shows up as a
        /// NullReferenceException when a Create method first dereferences it.
        /// </summary>
        public CloudPlaylistDataObjectFactory(ITagManager tagManager)
        {
            this.tagManager = tagManager;
        }

        /// <summary>
        /// Fills a playlist summary from one datum tag by tag, and is the only method here that
        /// takes an IMediaDatum rather than IMediaMetadata. Each field is handled on its own, so an
        /// unparseable id does not stop the title or counts from being set.
        /// </summary>
        public PlaylistSummary CreatePlaylistSummary(IMediaDatum playlistSummaryMediaDatum)
        {
            var playlistSummary = new PlaylistSummary();

            // The indexer is called twice, once to test for null and once to read; the id is set
            // only if the text is in a format Guid.TryParse accepts, such as the hyphenated
            // 8-4-4-4-12 hex form.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Playlist] != null &&
                Guid.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.Playlist].Value,
                    out var id))
            {
                playlistSummary.Id = id;
            }

            // Unlike the other tags this reads Values and takes the last entry, so with several
            // version values only the final one is parsed. Enumerable.Last throws
            // InvalidOperationException on an empty sequence, so a present tag with no values
            // throws here rather than being skipped.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Version] != null &&
                Guid.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.Version].Values.Last(),
                    out var versionId))
            {
                playlistSummary.VersionId = versionId;
            }

            // DateTime.TryParse uses the current culture, so the same text can parse to a
            // different date, or fail, depending on the machine's culture settings.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Created] != null &&
                DateTime.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.Created].Value,
                    out var created))
            {
                playlistSummary.Created = created;
            }

            // Parsed with the same culture-dependent rules as Created.
            if (playlistSummaryMediaDatum[tagManager.Playlist.LastModified] != null &&
                DateTime.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.LastModified].Value,
                    out var modified))
            {
                playlistSummary.Modified = modified;
            }

            // The title is copied without parsing, so any text is accepted as the name.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Title] != null)
            {
                playlistSummary.Name = playlistSummaryMediaDatum[tagManager.Playlist.Title].Value;
            }

            // Track count and total duration use int.TryParse, which accepts a leading sign and
            // surrounding whitespace but not decimals: "12" gives 12, "-3" gives -3, and "12.5"
            // fails.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Tracks] != null &&
                int.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.Tracks].Value,
                    out var totalItems))
            {
                playlistSummary.TotalItems = totalItems;
            }

            // Parsed as a signed int here, while the playable item's Duration is parsed as a uint.
            if (playlistSummaryMediaDatum[tagManager.Playlist.Duration] != null &&
                int.TryParse(
                    playlistSummaryMediaDatum[tagManager.Playlist.Duration].Value,
                    out var totalDuration))
            {
                playlistSummary.TotalDuration = totalDuration;
            }

            // All thumbnail values are copied into a new list in their stored order, replacing
            // whatever list the summary held.
            if (playlistSummaryMediaDatum[tagManager.Playlist.ArtworkThumbnails] != null)
            {
                playlistSummary.ArtworkThumbnails =
                    playlistSummaryMediaDatum[tagManager.Playlist.ArtworkThumbnails].Values.ToList();
            }

            return playlistSummary;
        }

        /// <summary>
        /// Builds the playable item through CreatePlayableItem, so every field mapping there
        /// applies here too, then adds the two grouping fields read from the same metadata.
        /// </summary>
        public GroupedPlayableItem CreateGroupedPlayableItem(IMediaMetadata playableItemMediaDatum)
        {
            var groupedPlayableItem = new GroupedPlayableItem();
            // This runs first, so the grouped item carries a mapped playable item even when the
            // index and grouping tags are absent.
            groupedPlayableItem.PlayableItem = this.CreatePlayableItem(playableItemMediaDatum);

            // Index stays unset when the tag is missing or not an integer; CreateIndexList skips
            // any item whose Index is null.
            if (playableItemMediaDatum[tagManager.Playlist.Index] != null &&
                int.TryParse(
                    playableItemMediaDatum[tagManager.Playlist.Index].Value,
                    out var index))
            {
                groupedPlayableItem.Index = index;
            }

            // The group id is the raw grouping text with no parsing, so items with identical text
            // get identical group ids.
            if (playableItemMediaDatum[tagManager.Audio.Grouping] != null)
            {
                groupedPlayableItem.GroupId = playableItemMediaDatum[tagManager.Audio.Grouping].Value;
            }

            return groupedPlayableItem;
        }

        /// <summary>
        /// Maps audio tags, plus the radio show tag, onto one playable item. Strings are copied
        /// as-is. Multi-valued people and genre tags become new lists. Counts and technical figures
        /// parse as uint, and the published date parses as a DateTime.
        /// </summary>
        public PlayableItem CreatePlayableItem(IMediaMetadata playableItemMediaDatum)
        {
            var playableItem = new PlayableItem();

            // Type is parsed as a signed int and then cast to EDatumType; C# allows that cast for
            // any integer, so a number with no matching enum member is stored unchanged.
            if (playableItemMediaDatum[tagManager.Audio.Type] != null &&
                int.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Type].Value,
                    out var type))
            {
                playableItem.Type = (CyreTro.MediaEndpoint.Support.EDatumType)type;
            }

            if (playableItemMediaDatum[tagManager.Audio.Provider] != null)
            {
                playableItem.Provider = playableItemMediaDatum[tagManager.Audio.Provider].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Title] != null)
            {
                playableItem.Title = playableItemMediaDatum[tagManager.Audio.Title].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Artwork] != null)
            {
                playableItem.Artwork = playableItemMediaDatum[tagManager.Audio.Artwork].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Uri] != null)
            {
                playableItem.Uri = playableItemMediaDatum[tagManager.Audio.Uri].Value;
            }

            // Artist and the other multi-valued tags below copy Values into a new List<string>.
            // All values are kept, not just one, and the item's list is a separate object from the
            // metadata's value collection.
            if (playableItemMediaDatum[tagManager.Audio.Artist] != null)
            {
                playableItem.Artist = new List<string>(playableItemMediaDatum[tagManager.Audio.Artist].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Composer] != null)
            {
                playableItem.Composer = new List<string>(playableItemMediaDatum[tagManager.Audio.Composer].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Conductor] != null)
            {
                playableItem.Conductor = new List<string>(playableItemMediaDatum[tagManager.Audio.Conductor].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Genre] != null)
            {
                playableItem.Genre = new List<string>(playableItemMediaDatum[tagManager.Audio.Genre].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.AlbumTitle] != null)
            {
                playableItem.AlbumTitle = playableItemMediaDatum[tagManager.Audio.AlbumTitle].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.AlbumArtworkFilename] != null)
            {
                playableItem.AlbumArtwork = playableItemMediaDatum[tagManager.Audio.AlbumArtworkFilename].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.AlbumArtistName] != null)
            {
                playableItem.AlbumArtist =
                    new List<string>(playableItemMediaDatum[tagManager.Audio.AlbumArtistName].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.AlbumGenre] != null)
            {
                playableItem.AlbumGenre = new List<string>(playableItemMediaDatum[tagManager.Audio.AlbumGenre].Values);
            }

            // Year and the numeric fields after it use uint.TryParse: "300" gives 300, but "-1" or
            // anything above uint.MaxValue (4294967295) fails and leaves the field unset.
            if (playableItemMediaDatum[tagManager.Audio.Year] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Year].Value,
                    out var year))
            {
                playableItem.Year = year;
            }

            if (playableItemMediaDatum[tagManager.Audio.Disc] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Disc].Value,
                    out var disc))
            {
                playableItem.Disc = disc;
            }

            if (playableItemMediaDatum[tagManager.Audio.Discs] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Discs].Value,
                    out var totalDiscs))
            {
                playableItem.TotalDiscs = totalDiscs;
            }

            if (playableItemMediaDatum[tagManager.Audio.Track] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Track].Value,
                    out var track))
            {
                playableItem.Track = track;
            }

            if (playableItemMediaDatum[tagManager.Audio.Tracks] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Tracks].Value,
                    out var totalTracks))
            {
                playableItem.TotalTracks = totalTracks;
            }

            if (playableItemMediaDatum[tagManager.Audio.Channels] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Channels].Value,
                    out var channels))
            {
                playableItem.Channels = channels;
            }

            if (playableItemMediaDatum[tagManager.Audio.Bitdepth] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Bitdepth].Value,
                    out var bitDepth))
            {
                playableItem.BitDepth = bitDepth;
            }

            if (playableItemMediaDatum[tagManager.Audio.Samplerate] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Samplerate].Value,
                    out var sampleRate))
            {
                playableItem.SampleRate = sampleRate;
            }

            if (playableItemMediaDatum[tagManager.Audio.Bitrate] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Bitrate].Value,
                    out var bitRate))
            {
                playableItem.BitRate = bitRate;
            }

            // Duration is a uint here, unlike the playlist summary's TotalDuration, which is
            // parsed as an int.
            if (playableItemMediaDatum[tagManager.Audio.Duration] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Duration].Value,
                    out var duration))
            {
                playableItem.Duration = duration;
            }

            if (playableItemMediaDatum[tagManager.Audio.MimeType] != null)
            {
                playableItem.MimeType = playableItemMediaDatum[tagManager.Audio.MimeType].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Work] != null)
            {
                playableItem.Work = playableItemMediaDatum[tagManager.Audio.Work].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Movement] != null)
            {
                playableItem.Movement = playableItemMediaDatum[tagManager.Audio.Movement].Value;
            }

            // Show is looked up in the radio tag group rather than the audio group, the only such
            // lookup in this method.
            if (playableItemMediaDatum[tagManager.Radio.Show] != null)
            {
                playableItem.Show = playableItemMediaDatum[tagManager.Radio.Show].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Episode] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Episode].Value,
                    out var episode))
            {
                playableItem.Episode = episode;
            }

            if (playableItemMediaDatum[tagManager.Audio.Episodes] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Episodes].Value,
                    out var totalEpisodes))
            {
                playableItem.TotalEpisodes = totalEpisodes;
            }

            if (playableItemMediaDatum[tagManager.Audio.Author] != null)
            {
                playableItem.Author = new List<string>(playableItemMediaDatum[tagManager.Audio.Author].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Narrator] != null)
            {
                playableItem.Narrator = new List<string>(playableItemMediaDatum[tagManager.Audio.Narrator].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Performer] != null)
            {
                playableItem.Performer = new List<string>(playableItemMediaDatum[tagManager.Audio.Performer].Values);
            }

            if (playableItemMediaDatum[tagManager.Audio.Publisher] != null)
            {
                playableItem.Publisher = playableItemMediaDatum[tagManager.Audio.Publisher].Value;
            }

            // Published uses the same culture-dependent DateTime.TryParse as the summary's Created
            // and Modified.
            if (playableItemMediaDatum[tagManager.Audio.Published] != null &&
                DateTime.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Published].Value,
                    out var published))
            {
                playableItem.Published = published;
            }

            if (playableItemMediaDatum[tagManager.Audio.Website] != null)
            {
                playableItem.Website = playableItemMediaDatum[tagManager.Audio.Website].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Location] != null)
            {
                playableItem.Location = playableItemMediaDatum[tagManager.Audio.Location].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Details] != null)
            {
                playableItem.Details = playableItemMediaDatum[tagManager.Audio.Details].Value;
            }

            if (playableItemMediaDatum[tagManager.Audio.Description] != null)
            {
                playableItem.Description = playableItemMediaDatum[tagManager.Audio.Description].Value;
            }

            // Rating is parsed as a uint with no range check, so any non-negative value up to
            // uint.MaxValue is stored.
            if (playableItemMediaDatum[tagManager.Audio.Rating] != null &&
                uint.TryParse(
                    playableItemMediaDatum[tagManager.Audio.Rating].Value,
                    out var rating))
            {
                playableItem.Rating = rating;
            }

            if (playableItemMediaDatum[tagManager.Audio.Extensions] != null)
            {
                // Extensions is kept as a single unparsed string.
                playableItem.Extensions = playableItemMediaDatum[tagManager.Audio.Extensions].Value;
            }

            return playableItem;
        }

        /// <summary>
        /// Reads only the playlist title and ignores every other tag on the metadata; a missing
        /// title leaves PlaylistName null.
        /// </summary>
        public CloudPlaylistCreationInformation CreateCloudPlaylistCreationInformation(IMediaMetadata createDataMediaDatum)
        {
            var cloudPlaylistCreationInformation = new CloudPlaylistCreationInformation();

            if (createDataMediaDatum[tagManager.Playlist.Title] != null)
            {
                cloudPlaylistCreationInformation.PlaylistName =
                    createDataMediaDatum[tagManager.Playlist.Title].Value;
            }

            return cloudPlaylistCreationInformation;
        }

        /// <summary>
        /// Uses the same title lookup as the creation method but fills NewPlaylistName; a missing
        /// title leaves it null.
        /// </summary>
        public CloudPlaylistModificationInformation CreateCloudPlaylistModificationInformation(IMediaMetadata modifyDataMediaDatum)
        {
            var cloudPlaylistModificationInformation = new CloudPlaylistModificationInformation();

            if (modifyDataMediaDatum[tagManager.Playlist.Title] != null)
            {
                cloudPlaylistModificationInformation.NewPlaylistName =
                    modifyDataMediaDatum[tagManager.Playlist.Title].Value;
            }

            return cloudPlaylistModificationInformation;
        }

        /// <summary>
        /// Maps each metadata entry through CreatePlayableItem in enumeration order, enumerating
        /// the sequence once. The result has one item per input, an empty input gives an empty
        /// list, and a null sequence throws NullReferenceException in the foreach.
        /// </summary>
        public List<PlayableItem> CreatePlayableItemList(IEnumerable<IMediaMetadata> playableItemMediaDatumList)
        {
            var playableItemList = new List<PlayableItem>();

            foreach (var playableItemMediaDatum in playableItemMediaDatumList)
            {
                playableItemList.Add(this.CreatePlayableItem(playableItemMediaDatum));
            }

            return playableItemList;
        }

        /// <summary>
        /// Grouped counterpart of CreatePlayableItemList: one GroupedPlayableItem per input, in
        /// input order.
        /// </summary>
        public List<GroupedPlayableItem> CreateGroupedPlayableItemList(IEnumerable<IMediaMetadata> playableItemMediaDatumList)
        {
            var playableItemList = new List<GroupedPlayableItem>();

            foreach (var playableItemMediaDatum in playableItemMediaDatumList)
            {
                playableItemList.Add(this.CreateGroupedPlayableItem(playableItemMediaDatum));
            }

            return playableItemList;
        }

        /// <summary>
        /// Collects the indexes of grouped items in input order and skips items whose index was
        /// never set. The result can therefore be shorter than the input, and it is neither sorted
        /// nor deduplicated: indexes 4, missing and 4 give [4, 4].
        /// </summary>
        public List<int> CreateIndexList(IEnumerable<GroupedPlayableItem> groupedPlayableItemList)
        {
            var indexList = new List<int>();

            foreach (var groupedPlayableItem in groupedPlayableItemList)
            {
                if (groupedPlayableItem.Index != null)
                {
                    indexList.Add(groupedPlayableItem.Index.Value);
                }
            }

            return indexList;
        }
    }
}
