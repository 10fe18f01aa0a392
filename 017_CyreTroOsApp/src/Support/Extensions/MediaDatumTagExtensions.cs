/*
 * Adds typed values to a MediaDatum, each under a fixed tag taken from one private TagManager
 * instance. Numbers and dates are converted to strings before storing. Flag-style methods store
 * the text "True". A few methods add two related tags, or add a tag only when a value is present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Types;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class MediaDatumTagExtensions
    {
        /// <summary>
        /// This instance is separate from the one in PinTagExtensions. It is created once, when the
        /// class is first used.
        /// </summary>
        private static readonly ITagManager tagManager = new TagManager();

        public static void AddArtistTag(this MediaDatum datum, string artist, bool shouldSplit = true)
        {
            datum.Add(tagManager.Audio.Artist, artist, shouldSplit);
        }

        public static void AddArtistIdTag(this MediaDatum datum, string artistId, bool shouldSplit = true)
        {
            datum.Add(tagManager.Audio.ArtistId, artistId, shouldSplit);
        }

        public static void AddDurationTag(this MediaDatum datum, string duration)
        {
            datum.Add(tagManager.Audio.Duration, duration);
        }

        /// <summary>
        /// uint.ToString gives plain digits, for example 24 gives "24".
        /// </summary>
        public static void AddBitDepthtag(this MediaDatum datum, uint bitDepth)
        {
            datum.Add(tagManager.Audio.Bitdepth, bitDepth.ToString());
        }

        /// <summary>
        /// The rate is formatted with the invariant culture and a "kHz" suffix, so 44.1 gives
        /// "44.1kHz" under any culture.
        /// </summary>
        public static void AddSampleRateTag(this MediaDatum datum, double samplerate)
        {
            datum.Add(tagManager.Audio.Samplerate, FormattableString.Invariant($"{samplerate}kHz"));
        }

        public static void AddResTag(this MediaDatum datum, string res)
        {
            // The res value is stored under the Weight tag.
            datum.Add(tagManager.Audio.Weight, res);
        }

        public static void AddPurchasedAtTag(this MediaDatum datum, ulong res)
        {
            datum.Add(tagManager.Audio.PurchasedAt, res.ToString());
        }

        public static void AddTrackCountTag(this MediaDatum datum, uint trackCount)
        {
            datum.Add(tagManager.Audio.Tracks, trackCount.ToString());
        }

        public static void AddContainerIdTag(this MediaDatum datum, string id)
        {
            datum.Add(tagManager.Container.Id, id);
        }

        public static void AddContainerTitleTag(this MediaDatum datum, string containerTitle)
        {
            datum.Add(tagManager.Container.Title, containerTitle);
        }

        public static void AddContainerArtworkTag(this MediaDatum datum, IMediaValue containerArtwork)
        {
            datum.Add(tagManager.Container.Artwork, containerArtwork);
        }

        public static void AddContainerArtworkTag(this MediaDatum datum, string containerArtwork)
        {
            datum.Add(tagManager.Container.Artwork, containerArtwork);
        }

        public static void AddDescriptionTag(this MediaDatum datum, string description)
        {
            // Surrounding whitespace is trimmed off. A null description throws, because Trim is
            // called on it.
            datum.Add(tagManager.Audio.Description, description.Trim());
        }

        public static void AddPlaylistCreatedAtTag(this MediaDatum datum, ulong createdAt)
        {
            datum.Add(tagManager.Playlist.Created, createdAt.ToString());
        }

        public static void AddPlaylistCreatedAtTag(this MediaDatum datum, DateTime createdAt)
        {
            // The DateTime overloads format with the current culture, while the ulong overloads
            // store the raw number.
            datum.Add(tagManager.Playlist.Created, createdAt.ToString());
        }

        public static void AddPlaylistModifiedAtTag(this MediaDatum datum, ulong modifiedAt)
        {
            datum.Add(tagManager.Playlist.LastModified, modifiedAt.ToString());
        }

        public static void AddPlaylistModifiedAtTag(this MediaDatum datum, DateTime modifiedAt)
        {
            datum.Add(tagManager.Playlist.LastModified, modifiedAt.ToString());
        }

        public static void AddAlbumId(this MediaDatum datum, string albumId)
        {
            datum.Add(tagManager.Audio.AlbumId, albumId);
        }

        public static void AddPublishedDateTagDateTag(this MediaDatum datum, string releasedAt)
        {
            datum.Add(tagManager.Audio.Published, releasedAt);
        }

        public static void AddPublishedDateTagDateTag(this MediaDatum datum, DateTimeOffset releasedAt)
        {
            // Drops the time of day and formats with current-culture month names. For example, 5
            // March 2021 gives "5 March 2021" under an English culture.
            datum.Add(tagManager.Audio.Published, releasedAt.Date.ToString("d MMMM yyyy", CultureInfo.CurrentCulture.DateTimeFormat));
        }

        public static void AddArtistBiographySummaryTag(this MediaDatum datum, string artistBio)
        {
            datum.Add(tagManager.Audio.ArtistBiographySummary, artistBio);
        }

        public static void AddArtistBiographyContentTag(this MediaDatum datum, string artistBio)
        {
            datum.Add(tagManager.Audio.ArtistBiographyContent, artistBio);
        }

        public static void AddRelatedArtistIDs(this MediaDatum datum, IEnumerable<uint> relatedArtistIDs)
        {
            // Each id becomes a separate entry under the same tag. An empty sequence adds nothing.
            foreach (var artistId in relatedArtistIDs)
            {
                datum.Add(tagManager.Audio.RelatedArtistIDs, artistId.ToString());
            }
        }

        /// <summary>
        /// The type is stored lowercased through ToTypeString, so it matches the type segment that
        /// PinHelpers puts in pin URIs.
        /// </summary>
        public static void AddPinTags(this MediaDatum datum, EPinType pinType, string pinMode, string pinUri, string title = "")
        {
            datum.Add(tagManager.Pins.Mode, pinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
            datum.Add(tagManager.Pins.Uri, pinUri);
            // The title tag is left out entirely for a null or empty title, instead of being
            // stored blank.
            if (!string.IsNullOrEmpty(title))
            {
                datum.Add(tagManager.Pins.Title, title);
            }
        }

        public static void AddPlaylistAddToSupport(this MediaDatum datum)
        {
            // true.ToString() stores the text "True".
            datum.Add(tagManager.Playlist.AddTo, true.ToString());
        }
        public static void AddPlaylistTrackID(this MediaDatum datum, string playlistTrackID)
        {
            datum.Add(tagManager.Playlist.Track, playlistTrackID);
        }

        public static void AddPlaylistRemoveFromSupport(this MediaDatum datum, string parentPlaylistID)
        {
            // Stores the id of the parent playlist that the item can be removed from, rather than
            // a flag.
            datum.Add(tagManager.Playlist.RemoveFrom, parentPlaylistID);
        }
        public static void AddPlaylistDeleteSupport(this MediaDatum datum)
        {
            datum.Add(tagManager.Playlist.Delete, true.ToString());
        }

        public static void AddTitleTag(this MediaDatum datum, string title)
        {
            datum.Add(tagManager.Audio.Title, title);
        }

        public static void AddUriTag(this MediaDatum datum, string uri)
        {
            datum.Add(tagManager.Audio.Uri, uri);
        }

        public static void AddTrackNumberTag(this MediaDatum datum, string trackNumber)
        {
            // The track number goes under Audio.Track, the same tag PinTagExtensions maps to
            // EPinType.Track.
            datum.Add(tagManager.Audio.Track, trackNumber);
        }

        public static void AddTrackArtworkTag(this MediaDatum datum, MediaValue artwork)
        {
            datum.Add(tagManager.Audio.Artwork, artwork);
        }

        public static void AddPreviewTag(this MediaDatum datum)
        {
            datum.Add(tagManager.Audio.Preview, true.ToString());
        }

        public static void AddCodecTag(this MediaDatum datum, string codec)
        {
            datum.Add(tagManager.Audio.Codec, string.Empty);
        }

        public static void AddComposerTag(this MediaDatum datum, string composer)
        {
            datum.Add(tagManager.Audio.Composer, composer, true);
        }

        public static void AddIsrcTag(this MediaDatum datum, string isrc)
        {
            datum.Add(tagManager.Audio.Isrc, isrc);
        }

        public static void AddAlbumArtistFromParentDatum(this MediaDatum datum, IMediaDatum parentDatum)
        {
            // Nothing is added when parentDatum is null or has no album artist name.
            var parentAlbumDatumArtist = parentDatum?[tagManager.Audio.AlbumArtistName];
            if (parentAlbumDatumArtist != null)
            {
                datum.Add(tagManager.Audio.AlbumArtistName, parentAlbumDatumArtist);
            }
        }

        public static void AddTrackAlbumNameTags(this MediaDatum datum, string albumName)
        {
            datum.Add(tagManager.Audio.Album, albumName);
            // The same name is written under both Album and AlbumTitle.
            AddAlbumTitleTag(datum, albumName);
        }

        public static void AddAlbumTitleTag(this MediaDatum datum, string albumTitle)
        {
            datum.Add(tagManager.Audio.AlbumTitle, albumTitle);
        }

        public static void AddAlbumGenreTag(this MediaDatum datum, string albumGenre)
        {
            datum.Add(tagManager.Audio.AlbumGenre, albumGenre);
        }

        public static void AddAlbumYearTag(this MediaDatum datum, DateTimeOffset releasedAt)
        {
            // Stores the whole DateTimeOffset as formatted by the current culture, including time
            // and offset.
            datum.Add(tagManager.Audio.AlbumYear, releasedAt.ToString());
        }

        public static void AddAlbumArtistNameTag(this MediaDatum datum, string artistName)
        {
            datum.Add(tagManager.Audio.AlbumArtistName, artistName);
        }

        public static void AddRecordLabelTags(this MediaDatum datum, string recordLableName, string id = null)
        {
            datum.Add(tagManager.Audio.RecordLabelName, recordLableName);
            // The label id is added only when one is given.
            if (id != null)
            {
                datum.Add(tagManager.Audio.RecordLabelId, id.ToString());
            }
        }

        public static void AddFavouritedAtTag(this MediaDatum datum, ulong favouritedAt)
        {
            datum.Add(tagManager.Audio.FavouritedAt, favouritedAt.ToString());
        }

        public static void AddFavouritedAtTag(this MediaDatum datum, DateTime favouritedAt)
        {
            datum.Add(tagManager.Audio.FavouritedAt, favouritedAt.ToString());
        }

        public static void AddPlaylistTitleTag(this MediaDatum datum, string playlistTitle)
        {
            datum.Add(tagManager.Playlist.Title, playlistTitle);
        }

        public static void AddPlaylistDurationTag(this MediaDatum datum, uint playlistDuration)
        {
            datum.Add(tagManager.Playlist.Duration, playlistDuration.ToString());
        }

        public static void AddPlaylistTypeTag(this MediaDatum datum, EPlaylistType playlistType)
        {
            datum.Add(tagManager.Playlist.PlaylistType, playlistType.ToString());
        }

        public static void AddBrowseIDTag(this MediaDatum datum, string browseId)
        {
            datum.Add(tagManager.Browse.Id, browseId);
        }
        
        public static void AddMixTag(this MediaDatum datum, string mixId)
        {
            datum.Add(tagManager.Audio.Mix, mixId);
        }

    }
}
