/*
 * Defines the tag sets for the audio, video, image, playlist, container, radio and browse realms,
 * one class per realm deriving from TagRealmBase. Each class keeps its tags in static readonly
 * fields, each built once by a Tag factory from an integer id, a TagRealm value and a name string,
 * and exposes them through get-only properties that return those same field objects. Each
 * constructor passes every tag field of its class, one Add call per field, to the inherited Add
 * together with the caller's initialiser; the video constructor adds nothing. Audio, video, image
 * and playlist constructors forward the global realm to the base constructor, while container,
 * radio and browse use the base's parameterless one. No two tags in these classes share an id.
 */
using System;






namespace CyreTro.Os.App
{
    /// <summary>
    /// Audio tag set, the largest realm here: ids 100 to 132 for per-item fields and 199 to 236 for
    /// album, playlist, podcast, book, biography and related entries, with 113, 117 and 217 not
    /// used by any tag in this class.
    /// </summary>
    internal class TagRealmAudio : TagRealmBase, ITagRealmAudio
    {
        /// <summary>
        /// Passes each of the class's static tags, paired with aInitialiser, to the inherited Add,
        /// and aGlobal to the base constructor. The Add order follows neither the field order nor
        /// the id order, so a new tag needs both a field and an Add call here; a field without an
        /// Add call is still reachable through its property but never reaches the initialiser.
        /// </summary>
        public TagRealmAudio(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            // The static field initializers have already run before any instance constructor
            // executes, so every tag read here is already built by its factory.
            Add(type, aInitialiser);
            Add(description, aInitialiser);
            Add(channels, aInitialiser);
            Add(bitdepth, aInitialiser);
            Add(sampleRate, aInitialiser);
            Add(bitrate, aInitialiser);
            Add(duration, aInitialiser);
            Add(codec, aInitialiser);
            Add(artist, aInitialiser);
            Add(bpm, aInitialiser);
            Add(composer, aInitialiser);
            Add(conductor, aInitialiser);
            Add(disc, aInitialiser);
            Add(genre, aInitialiser);
            Add(grouping, aInitialiser);
            Add(lyrics, aInitialiser);
            Add(title, aInitialiser);
            Add(track, aInitialiser);
            Add(tracks, aInitialiser);
            Add(year, aInitialiser);
            Add(artwork, aInitialiser);
            Add(uri, aInitialiser);
            Add(weight, aInitialiser);
            Add(availability, aInitialiser);
            Add(favourited, aInitialiser);
            Add(favouritedAt, aInitialiser);
            Add(recordLabelId, aInitialiser);
            Add(recordLabelName, aInitialiser);
            Add(isrc, aInitialiser);
            Add(purchasedAt, aInitialiser);
            // artistId (id 132) is declared last among the per-item fields but added here after
            // purchasedAt, closing the first group of Add calls.
            Add(artistId, aInitialiser);

            // The second group opens with the two tags built by CreateTagKey, albumId (199) and
            // album (200), followed by the dotted album.* tags in id order from 201 to 207.
            Add(albumId, aInitialiser);
            Add(album, aInitialiser);
            Add(albumTitle, aInitialiser);
            Add(albumArtist, aInitialiser);
            Add(albumArtworkFilename, aInitialiser);
            Add(albumArtworkCodec, aInitialiser);
            Add(albumDiscs, aInitialiser);
            Add(albumYear, aInitialiser);
            Add(albumGenre, aInitialiser);
            // preview is added here, between playlist (208) and podcast (209), although its id is
            // 235; the Add position and the id sequence are independent of each other.
            Add(playlist, aInitialiser);
            Add(preview, aInitialiser);
            Add(podcast, aInitialiser);
            Add(book, aInitialiser);
            Add(episode, aInitialiser);
            Add(episodes, aInitialiser);
            Add(provider, aInitialiser);
            Add(discs, aInitialiser);
            Add(work, aInitialiser);
            Add(movement, aInitialiser);
            Add(author, aInitialiser);
            Add(narrator, aInitialiser);
            Add(performer, aInitialiser);
            Add(publisher, aInitialiser);
            Add(published, aInitialiser);
            Add(website, aInitialiser);
            Add(location, aInitialiser);
            Add(details, aInitialiser);
            Add(rating, aInitialiser);
            // extensions, mimeType, mix and language follow in id order, 227 to 230.
            Add(extensions, aInitialiser);
            Add(mimeType, aInitialiser);
            Add(mix, aInitialiser);
            Add(language, aInitialiser);
            // The three biography tags are added summary, content with links, then content, while
            // their ids run summary 231, content 232, content with links 233.
            Add(artistBiographySummary, aInitialiser);
            Add(artistBiographyContentWithLinks, aInitialiser);
            Add(artistBiographyContent, aInitialiser);
            // relatedArtistIDs (234) is the last tag of the main block; top is added separately
            // after it.
            Add(relatedArtistIDs, aInitialiser);

            // top carries the highest id in the audio realm, 236.
            Add(top, aInitialiser);
        }

        // ITagRealmAudio
        public ITag Type
        {
            // Every getter in this class returns a static field, so two instances of TagRealmAudio
            // hand back the same ITag object for the same property.
            get
            {
                return type;
            }
        }
        public ITag Description
        {
            get
            {
                return description;
            }
        }
        public ITag Channels
        {
            get
            {
                return channels;
            }
        }
        public ITag Bitdepth
        {
            get
            {
                return bitdepth;
            }
        }
        /// <summary>
        /// Property name Samplerate differs in case from the field sampleRate; the tag's name
        /// string is "samplerate".
        /// </summary>
        public ITag Samplerate
        {
            get
            {
                return sampleRate;
            }
        }
        /// <summary>
        /// Bitrate sits next to Samplerate and Bitdepth; all three come from CreateTagNumeric.
        /// </summary>
        public ITag Bitrate
        {
            get
            {
                return bitrate;
            }
        }
        public ITag Duration
        {
            get
            {
                return duration;
            }
        }
        public ITag Codec
        {
            get
            {
                return codec;
            }
        }
        /// <summary>
        /// Artist returns a tag built with CreateTagArticled, as does AlbumArtistName; the
        /// remaining audio tags use the text, numeric, searchable or key factories.
        /// </summary>
        public ITag Artist
        {
            get
            {
                return artist;
            }
        }
        /// <summary>
        /// ArtistId returns a text tag with id 132, distinct from the artist tag with id 108.
        /// </summary>
        public ITag ArtistId
        {
            get
            {
                return artistId;
            }
        }
        public ITag Bpm
        {
            get
            {
                return bpm;
            }
        }
        public ITag Composer
        {
            get
            {
                return composer;
            }
        }
        public ITag Conductor
        {
            get
            {
                return conductor;
            }
        }
        public ITag Disc
        {
            get
            {
                return disc;
            }
        }
        public ITag Genre
        {
            get
            {
                return genre;
            }
        }
        public ITag Grouping
        {
            get
            {
                return grouping;
            }
        }
        public ITag Lyrics
        {
            get
            {
                return lyrics;
            }
        }
        /// <summary>
        /// Title returns the audio realm's searchable title tag, id 118; the image and playlist
        /// realms hold their own title tags with other ids.
        /// </summary>
        public ITag Title
        {
            get
            {
                return title;
            }
        }
        public ITag Track
        {
            get
            {
                return track;
            }
        }
        public ITag Tracks
        {
            get
            {
                return tracks;
            }
        }
        public ITag Year
        {
            get
            {
                return year;
            }
        }
        public ITag Artwork
        {
            get
            {
                return artwork;
            }
        }
        public ITag Uri
        {
            get
            {
                return uri;
            }
        }
        public ITag Weight
        {
            get
            {
                return weight;
            }
        }
        public ITag Availability
        {
            get
            {
                return availability;
            }
        }
        public ITag Isrc
        {
            get
            {
                return isrc;
            }
        }
        public ITag PurchasedAt
        {
            get
            {
                return purchasedAt;
            }
        }
        /// <summary>
        /// Album and AlbumId return the two key tags of this realm, ids 200 and 199.
        /// </summary>
        public ITag Album
        {
            get
            {
                return album;
            }
        }
        public ITag AlbumId
        {
            get
            {
                return albumId;
            }
        }
        public ITag AlbumTitle
        {
            get
            {
                return albumTitle;
            }
        }
        /// <summary>
        /// The property is named AlbumArtistName but returns the albumArtist field, whose name
        /// string is "album.artist".
        /// </summary>
        public ITag AlbumArtistName
        {
            get
            {
                return albumArtist;
            }
        }
        public ITag AlbumArtworkFilename
        {
            get
            {
                return albumArtworkFilename;
            }
        }
        public ITag AlbumArtworkCodec
        {
            get
            {
                return albumArtworkCodec;
            }
        }
        /// <summary>
        /// AlbumDiscs returns a numeric tag (205), whereas Discs returns a separate text tag (214).
        /// </summary>
        public ITag AlbumDiscs
        {
            get
            {
                return albumDiscs;
            }
        }
        public ITag AlbumYear
        {
            get
            {
                return albumYear;
            }
        }
        public ITag AlbumGenre
        {
            get
            {
                return albumGenre;
            }
        }
        public ITag Playlist
        {
            get
            {
                return playlist;
            }
        }
        public ITag Preview
        {
            get
            {
                return preview;
            }
        }
        /// <summary>
        /// Top is declared among the playlist and preview getters but its tag, id 236, is added
        /// last in the constructor.
        /// </summary>
        public ITag Top
        {
            get
            {
                return top;
            }
        }
        public ITag Podcast
        {
            get
            {
                return podcast;
            }
        }
        public ITag Book
        {
            get
            {
                return book;
            }
        }
        public ITag Favourited
        {
            get
            {
                return favourited;
            }
        }
        public ITag FavouritedAt
        {
            get
            {
                return favouritedAt;
            }
        }
        public ITag Episode
        {
            get
            {
                return episode;
            }
        }
        public ITag Episodes
        {
            get
            {
                return episodes;
            }
        }
        public ITag Provider
        {
            get
            {
                return provider;
            }
        }
        /// <summary>
        /// Discs is a text tag named "discs", independent of the numeric disc (112) and album.discs
        /// (205) tags.
        /// </summary>
        public ITag Discs
        {
            get
            {
                return discs;
            }
        }
        public ITag Work
        {
            get
            {
                return work;
            }
        }
        public ITag Movement
        {
            get
            {
                return movement;
            }
        }
        public ITag Author
        {
            get
            {
                return author;
            }
        }
        public ITag Narrator
        {
            get
            {
                return narrator;
            }
        }
        public ITag Performer
        {
            get
            {
                return performer;
            }
        }
        public ITag Publisher
        {
            get
            {
                return publisher;
            }
        }
        public ITag RecordLabelId
        {
            get
            {
                return recordLabelId;
            }
        }
        public ITag RecordLabelName
        {
            get
            {
                return recordLabelName;
            }
        }
        public ITag Published
        {
            get
            {
                return published;
            }
        }
        public ITag Website
        {
            get
            {
                return website;
            }
        }
        public ITag Location
        {
            get
            {
                return location;
            }
        }
        public ITag Details
        {
            get
            {
                return details;
            }
        }
        public ITag Rating
        {
            get
            {
                return rating;
            }
        }
        public ITag Extensions
        {
            get
            {
                return extensions;
            }
        }
        public ITag MimeType
        {
            get
            {
                return mimeType;
            }
        }
        public ITag Mix
        {
            get
            {
                return mix;
            }
        }
        public ITag Language
        {
            get
            {
                return language;
            }
        }
        public ITag ArtistBiographySummary
        {
            get
            {
                return artistBiographySummary;
            }
        }
        public ITag ArtistBiographyContent
        {
            get
            {
                return artistBiographyContent;
            }
        }
        public ITag ArtistBiographyContentWithLinks
        {
            get
            {
                return artistBiographyContentWithLinks;
            }
        }
        /// <summary>
        /// The property, field and name string spell this tag three ways: RelatedArtistIDs,
        /// relatedArtistIDs and "related_Artist_Ids".
        /// </summary>
        public ITag RelatedArtistIDs
        {
            get
            {
                return relatedArtistIDs;
            }
        }

        /// <summary>
        /// Each field is built once when the type is initialised and cannot be reassigned
        /// afterwards; the integer is the tag id, TagRealm.Audio places it in this realm and the
        /// string is its name.
        /// </summary>
        private static readonly ITag type = Tag.CreateTagText(100, TagRealm.Audio, "type");
        private static readonly ITag description = Tag.CreateTagText(101, TagRealm.Audio, "description");
        /// <summary>
        /// The technical stream properties channels, bitdepth, samplerate, bitrate and duration are
        /// all built with CreateTagNumeric, ids 102 to 106.
        /// </summary>
        private static readonly ITag channels = Tag.CreateTagNumeric(102, TagRealm.Audio, "channels");
        private static readonly ITag bitdepth = Tag.CreateTagNumeric(103, TagRealm.Audio, "bitdepth");
        private static readonly ITag sampleRate = Tag.CreateTagNumeric(104, TagRealm.Audio, "samplerate");
        private static readonly ITag bitrate = Tag.CreateTagNumeric(105, TagRealm.Audio, "bitrate");
        private static readonly ITag duration = Tag.CreateTagNumeric(106, TagRealm.Audio, "duration");
        private static readonly ITag codec = Tag.CreateTagText(107, TagRealm.Audio, "codec");
        /// <summary>
        /// artist is one of two tags in this realm built with CreateTagArticled; album.artist at
        /// 202 is the other.
        /// </summary>
        private static readonly ITag artist = Tag.CreateTagArticled(108, TagRealm.Audio, "artist");
        private static readonly ITag bpm = Tag.CreateTagNumeric(109, TagRealm.Audio, "bpm");
        /// <summary>
        /// composer and conductor use CreateTagSearchable, as do title (118) and album.title (201).
        /// </summary>
        private static readonly ITag composer = Tag.CreateTagSearchable(110, TagRealm.Audio, "composer");
        private static readonly ITag conductor = Tag.CreateTagSearchable(111, TagRealm.Audio, "conductor");
        private static readonly ITag disc = Tag.CreateTagNumeric(112, TagRealm.Audio, "disc");
        /// <summary>
        /// genre takes id 114; 113 is not used by any tag here.
        /// </summary>
        private static readonly ITag genre = Tag.CreateTagText(114, TagRealm.Audio, "genre");
        private static readonly ITag grouping = Tag.CreateTagText(115, TagRealm.Audio, "grouping");
        private static readonly ITag lyrics = Tag.CreateTagText(116, TagRealm.Audio, "lyrics");
        /// <summary>
        /// title takes id 118; 117 is not used by any tag here.
        /// </summary>
        private static readonly ITag title = Tag.CreateTagSearchable(118, TagRealm.Audio, "title");
        private static readonly ITag track = Tag.CreateTagNumeric(119, TagRealm.Audio, "track");
        private static readonly ITag tracks = Tag.CreateTagNumeric(120, TagRealm.Audio, "tracks");
        private static readonly ITag year = Tag.CreateTagNumeric(121, TagRealm.Audio, "year");
        /// <summary>
        /// artwork and uri are built with CreateTagNumeric here, while the playlist realm's uri at
        /// 306 uses CreateTagText.
        /// </summary>
        private static readonly ITag artwork = Tag.CreateTagNumeric(122, TagRealm.Audio, "artwork");
        private static readonly ITag uri = Tag.CreateTagNumeric(123, TagRealm.Audio, "uri");
        private static readonly ITag weight = Tag.CreateTagText(124, TagRealm.Audio, "weight");
        private static readonly ITag availability = Tag.CreateTagText(125, TagRealm.Audio, "availability");
        private static readonly ITag favourited = Tag.CreateTagText(126, TagRealm.Audio, "favourited");
        private static readonly ITag recordLabelId = Tag.CreateTagText(127, TagRealm.Audio, "recordLabelId");
        private static readonly ITag recordLabelName = Tag.CreateTagText(128, TagRealm.Audio, "recordLabelName");
        private static readonly ITag isrc = Tag.CreateTagText(129, TagRealm.Audio, "isrc");
        /// <summary>
        /// Two of the names in this run use underscores, purchased_at (130) and favourited_at
        /// (131), while recordLabelId and recordLabelName are camel-cased.
        /// </summary>
        private static readonly ITag purchasedAt = Tag.CreateTagText(130, TagRealm.Audio, "purchased_at");
        private static readonly ITag favouritedAt = Tag.CreateTagText(131, TagRealm.Audio, "favourited_at");
        private static readonly ITag artistId = Tag.CreateTagText(132, TagRealm.Audio, "artistId");
        /// <summary>
        /// albumId and album are the only audio tags built with CreateTagKey.
        /// </summary>
        private static readonly ITag albumId = Tag.CreateTagKey(199, TagRealm.Audio, "albumId");
        private static readonly ITag album = Tag.CreateTagKey(200, TagRealm.Audio, "album");
        /// <summary>
        /// Names from 201 to 207 use a dotted album. prefix.
        /// </summary>
        private static readonly ITag albumTitle = Tag.CreateTagSearchable(201, TagRealm.Audio, "album.title");
        private static readonly ITag albumArtist = Tag.CreateTagArticled(202, TagRealm.Audio, "album.artist");
        private static readonly ITag albumArtworkFilename = Tag.CreateTagText(203, TagRealm.Audio, "album.artwork.filename");
        private static readonly ITag albumArtworkCodec = Tag.CreateTagText(204, TagRealm.Audio, "album.artwork.codec");
        private static readonly ITag albumDiscs = Tag.CreateTagNumeric(205, TagRealm.Audio, "album.discs");
        private static readonly ITag albumYear = Tag.CreateTagNumeric(206, TagRealm.Audio, "album.year");
        private static readonly ITag albumGenre = Tag.CreateTagText(207, TagRealm.Audio, "album.genre");
        /// <summary>
        /// playlist here is an audio text tag (208), separate from the playlist realm's key tag
        /// "playlist" at 300.
        /// </summary>
        private static readonly ITag playlist = Tag.CreateTagText(208, TagRealm.Audio, "playlist");
        private static readonly ITag podcast = Tag.CreateTagText(209, TagRealm.Audio, "podcast");
        private static readonly ITag book = Tag.CreateTagText(210, TagRealm.Audio, "book");
        private static readonly ITag episode = Tag.CreateTagText(211, TagRealm.Audio, "Episode");
        private static readonly ITag episodes = Tag.CreateTagText(212, TagRealm.Audio, "episodes");
        private static readonly ITag provider = Tag.CreateTagText(213, TagRealm.Audio, "provider");
        private static readonly ITag discs = Tag.CreateTagText(214, TagRealm.Audio, "discs");
        private static readonly ITag work = Tag.CreateTagText(215, TagRealm.Audio, "work");
        private static readonly ITag movement = Tag.CreateTagText(216, TagRealm.Audio, "movement");
        /// <summary>
        /// author takes id 218; 217 is not used by any tag here.
        /// </summary>
        private static readonly ITag author = Tag.CreateTagText(218, TagRealm.Audio, "author");
        private static readonly ITag narrator = Tag.CreateTagText(219, TagRealm.Audio, "narrator");
        private static readonly ITag performer = Tag.CreateTagText(220, TagRealm.Audio, "performer");
        private static readonly ITag publisher = Tag.CreateTagText(221, TagRealm.Audio, "publisher");
        private static readonly ITag published = Tag.CreateTagText(222, TagRealm.Audio, "published");
        private static readonly ITag website = Tag.CreateTagText(223, TagRealm.Audio, "website");
        private static readonly ITag location = Tag.CreateTagText(224, TagRealm.Audio, "location");
        private static readonly ITag details = Tag.CreateTagText(225, TagRealm.Audio, "details");
        private static readonly ITag rating = Tag.CreateTagText(226, TagRealm.Audio, "rating");
        private static readonly ITag extensions = Tag.CreateTagText(227, TagRealm.Audio, "extensions");
        /// <summary>
        /// mime.type keeps the dotted naming style while its field and property are camel-cased
        /// mimeType and MimeType.
        /// </summary>
        private static readonly ITag mimeType = Tag.CreateTagText(228, TagRealm.Audio, "mime.type");
        private static readonly ITag mix = Tag.CreateTagText(229, TagRealm.Audio, "mix");
        private static readonly ITag language = Tag.CreateTagText(230, TagRealm.Audio, "language");
        private static readonly ITag artistBiographySummary = Tag.CreateTagText(231, TagRealm.Audio, "artist.biography.summary");
        private static readonly ITag artistBiographyContent = Tag.CreateTagText(232, TagRealm.Audio, "artist.biography.content");
        /// <summary>
        /// The longest name in this realm combines dots and an underscore:
        /// artist.biography.content_with_links.
        /// </summary>
        private static readonly ITag artistBiographyContentWithLinks = Tag.CreateTagText(233, TagRealm.Audio, "artist.biography.content_with_links");
        private static readonly ITag relatedArtistIDs = Tag.CreateTagText(234, TagRealm.Audio, "related_Artist_Ids");
        /// <summary>
        /// preview and top hold the two highest audio ids, 235 and 236, though they appear in the
        /// middle and at the end of the constructor's Add sequence.
        /// </summary>
        private static readonly ITag preview = Tag.CreateTagText(235, TagRealm.Audio, "preview");
        private static readonly ITag top = Tag.CreateTagText(236, TagRealm.Audio, "top");
    }

    /// <summary>
    /// Video realm with no tags of its own; it only satisfies ITagRealmVideo and forwards the
    /// global realm to the base.
    /// </summary>
    internal class TagRealmVideo : TagRealmBase, ITagRealmVideo
    {
        /// <summary>
        /// aInitialiser is accepted for a constructor shape matching the other realms, but nothing
        /// is passed to Add, so this realm contributes no tags to the initialiser.
        /// </summary>
        public TagRealmVideo(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
        }
    }

    /// <summary>
    /// Image tag set with ids 800 to 805, added in id order.
    /// </summary>
    internal class TagRealmImage : TagRealmBase, ITagRealmImage
    {
        /// <summary>
        /// Adds the six image tags in the same order as their fields, and forwards aGlobal to the
        /// base constructor.
        /// </summary>
        public TagRealmImage(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            Add(type, aInitialiser);
            Add(title, aInitialiser);
            Add(embedded, aInitialiser);
            Add(codec, aInitialiser);
            Add(width, aInitialiser);
            Add(height, aInitialiser);
        }

        // ITagRealmImage
        public ITag Type
        {
            // As in the audio realm, each getter returns a static field, so all instances share
            // the same six tag objects.
            get
            {
                return type;
            }
        }
        /// <summary>
        /// Title returns the image realm's own searchable title tag, id 801, not the audio one.
        /// </summary>
        public ITag Title
        {
            get
            {
                return title;
            }
        }
        public ITag Embedded
        {
            get
            {
                return embedded;
            }
        }
        public ITag Codec
        {
            get
            {
                return codec;
            }
        }
        public ITag Width
        {
            get
            {
                return width;
            }
        }
        public ITag Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// type, embedded and codec use CreateTagText; codec here (803) is a separate tag from the
        /// audio codec at 107.
        /// </summary>
        private static readonly ITag type = Tag.CreateTagText(800, TagRealm.Image, "type");
        /// <summary>
        /// title is the only image tag built with CreateTagSearchable.
        /// </summary>
        private static readonly ITag title = Tag.CreateTagSearchable(801, TagRealm.Image, "title");
        private static readonly ITag embedded = Tag.CreateTagText(802, TagRealm.Image, "embedded");
        private static readonly ITag codec = Tag.CreateTagText(803, TagRealm.Image, "codec");
        /// <summary>
        /// width and height are the only numeric image tags, ids 804 and 805.
        /// </summary>
        private static readonly ITag width = Tag.CreateTagNumeric(804, TagRealm.Image, "width");
        private static readonly ITag height = Tag.CreateTagNumeric(805, TagRealm.Image, "height");
    }

    /// <summary>
    /// Playlist tag set: ids 300 to 314 for playlist properties, plus 397 to 399 for the delete,
    /// remove-from and add-to tags at the top of the range.
    /// </summary>
    internal class TagRealmPlaylist : TagRealmBase, ITagRealmPlaylist
    {
        /// <summary>
        /// Adds the playlist tags and forwards aGlobal to the base constructor; the last three
        /// calls put delete, removeFrom and addTo in ascending id order, 397, 398, 399.
        /// </summary>
        public TagRealmPlaylist(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            Add(playlist, aInitialiser);
            Add(playlistType, aInitialiser);
            Add(playlistTitle, aInitialiser);
            // artist, title, duration, uri, track and tracks here are playlist-realm tags with ids
            // 303 to 311, not the audio tags of the same names.
            Add(artist, aInitialiser);
            Add(title, aInitialiser);
            Add(duration, aInitialiser);
            Add(uri, aInitialiser);
            Add(lastModified, aInitialiser);
            Add(version, aInitialiser);
            Add(created, aInitialiser);
            Add(track, aInitialiser);
            Add(tracks, aInitialiser);
            Add(index, aInitialiser);
            Add(playlistCategory, aInitialiser);
            Add(artworkThumbnails, aInitialiser);
            // delete, removeFrom and addTo come after artworkThumbnails, so they follow every 300
            // to 314 tag in the Add order.
            Add(delete, aInitialiser);
            Add(removeFrom, aInitialiser);
            Add(addTo, aInitialiser);
        }

        // ITagRealmPlaylist
        public ITag Playlist
        {
            // Each getter returns a static field; the ITag objects are shared by every
            // TagRealmPlaylist instance.
            get
            {
                return playlist;
            }
        }
        public ITag PlaylistType
        {
            get
            {
                return playlistType;
            }
        }
        public ITag PlaylistTitle
        {
            get
            {
                return playlistTitle;
            }
        }
        public ITag Artist
        {
            get
            {
                return artist;
            }
        }
        /// <summary>
        /// Title here returns a text tag (304), whereas the audio and image title tags are
        /// searchable.
        /// </summary>
        public ITag Title
        {
            get
            {
                return title;
            }
        }
        public ITag Duration
        {
            get
            {
                return duration;
            }
        }
        public ITag Uri
        {
            get
            {
                return uri;
            }
        }
        public ITag LastModified
        {
            get
            {
                return lastModified;
            }
        }
        public ITag Version
        {
            get
            {
                return version;
            }
        }
        public ITag Created
        {
            get
            {
                return created;
            }
        }
        public ITag Track
        {
            get
            {
                return track;
            }
        }
        public ITag Tracks
        {
            get
            {
                return tracks;
            }
        }
        public ITag Index
        {
            get
            {
                return index;
            }
        }
        public ITag PlaylistCategory
        {
            get
            {
                return playlistCategory;
            }
        }
        public ITag ArtworkThumbnails
        {
            get
            {
                return artworkThumbnails;
            }
        }
        /// <summary>
        /// The getters list AddTo, RemoveFrom, Delete, the reverse of the constructor's Add order.
        /// </summary>
        public ITag AddTo
        {
            get
            {
                return addTo;
            }
        }
        public ITag RemoveFrom
        {
            get
            {
                return removeFrom;
            }
        }
        public ITag Delete
        {
            get
            {
                return delete;
            }
        }

        /// <summary>
        /// playlist is the only tag in this realm built with CreateTagKey, mirroring album and
        /// albumId in the audio realm.
        /// </summary>
        private static readonly ITag playlist = Tag.CreateTagKey(300, TagRealm.Playlist, "playlist");
        private static readonly ITag playlistType = Tag.CreateTagText(301, TagRealm.Playlist, "playlist.type");
        private static readonly ITag playlistTitle = Tag.CreateTagText(302, TagRealm.Playlist, "playlist.title");
        private static readonly ITag artist = Tag.CreateTagText(303, TagRealm.Playlist, "artist");
        private static readonly ITag title = Tag.CreateTagText(304, TagRealm.Playlist, "title");
        /// <summary>
        /// duration is the only numeric tag in the playlist realm; track and tracks, numeric in the
        /// audio realm, are text tags here.
        /// </summary>
        private static readonly ITag duration = Tag.CreateTagNumeric(305, TagRealm.Playlist, "duration");
        private static readonly ITag uri = Tag.CreateTagText(306, TagRealm.Playlist, "uri");
        /// <summary>
        /// last.modified, version and created are all text tags, ids 307 to 309.
        /// </summary>
        private static readonly ITag lastModified = Tag.CreateTagText(307, TagRealm.Playlist, "last.modified");
        private static readonly ITag version = Tag.CreateTagText(308, TagRealm.Playlist, "version");
        private static readonly ITag created = Tag.CreateTagText(309, TagRealm.Playlist, "created");
        private static readonly ITag track = Tag.CreateTagText(310, TagRealm.Playlist, "track");
        private static readonly ITag tracks = Tag.CreateTagText(311, TagRealm.Playlist, "tracks");
        private static readonly ITag index = Tag.CreateTagText(312, TagRealm.Playlist, "index");
        /// <summary>
        /// The name string "playlist.cateogry" is the stored name of id 313 exactly as written.
        /// </summary>
        private static readonly ITag playlistCategory = Tag.CreateTagText(313, TagRealm.Playlist, "playlist.cateogry");
        private static readonly ITag artworkThumbnails = Tag.CreateTagText(314, TagRealm.Playlist, "artworkThumbnails");
        /// <summary>
        /// These three ids count down from 399, so addTo is 399, removeFrom 398 and delete 397,
        /// leaving 315 to 396 unused.
        /// </summary>
        private static readonly ITag addTo = Tag.CreateTagText(399, TagRealm.Playlist, "playlist.addto");
        private static readonly ITag removeFrom = Tag.CreateTagText(398, TagRealm.Playlist, "playlist.removeFrom");
        private static readonly ITag delete = Tag.CreateTagText(397, TagRealm.Playlist, "playlist.delete");
    }

    /// <summary>
    /// Container tag set with ids 400 to 403, all built with CreateTagText.
    /// </summary>
    internal class TagRealmContainer : TagRealmBase, ITagRealmContainer
    {
        /// <summary>
        /// Uses the base class's parameterless constructor, so no global realm is passed, unlike
        /// the audio, video, image and playlist realms.
        /// </summary>
        public TagRealmContainer(ITagManagerInitialiser aInitialiser)
        {
            // id is added first although it has the highest container id, 403, and its field is
            // declared last.
            Add(id, aInitialiser);
            Add(title, aInitialiser);
            Add(description, aInitialiser);
            Add(artwork, aInitialiser);
        }

        // ITagRealmContainer
        public ITag Id
        {
            // Each getter returns one of the four static container tags, shared by all instances.
            get
            {
                return id;
            }
        }
        public ITag Title
        {
            get
            {
                return title;
            }
        }
        public ITag Description
        {
            get
            {
                return description;
            }
        }
        public ITag Artwork
        {
            get
            {
                return artwork;
            }
        }

        /// <summary>
        /// title, description and artwork take 400 to 402 in declaration order, and id follows at
        /// 403.
        /// </summary>
        private static readonly ITag title = Tag.CreateTagText(400, TagRealm.Container, "title");
        private static readonly ITag description = Tag.CreateTagText(401, TagRealm.Container, "description");
        private static readonly ITag artwork = Tag.CreateTagText(402, TagRealm.Container, "artwork");
        private static readonly ITag id = Tag.CreateTagText(403, TagRealm.Container, "id");
    }

    /// <summary>
    /// Radio tag set in two id blocks, 1000 to 1003 and 1100 to 1101, all built with CreateTagText.
    /// </summary>
    internal class TagRealmRadio : TagRealmBase, ITagRealmRadio
    {
        /// <summary>
        /// Like the container realm, this constructor calls the parameterless base constructor and
        /// passes no global realm.
        /// </summary>
        public TagRealmRadio(ITagManagerInitialiser aInitialiser)
        {
            Add(host, aInitialiser);
            Add(schedule, aInitialiser);
            Add(slogan, aInitialiser);
            Add(network, aInitialiser);
            Add(show, aInitialiser);
            Add(station, aInitialiser);
        }

        // ITagRealmRadio
        public ITag Host
        {
            // Each getter returns one of the six static radio tags, shared by all instances.
            get
            {
                return host;
            }
        }
        public ITag Schedule
        {
            get
            {
                return schedule;
            }
        }
        public ITag Slogan
        {
            get
            {
                return slogan;
            }
        }
        public ITag Network
        {
            get
            {
                return network;
            }
        }
        public ITag Show
        {
            get
            {
                return show;
            }
        }
        public ITag Station
        {
            get
            {
                return station;
            }
        }

        /// <summary>
        /// host, schedule, slogan and network fill 1000 to 1003.
        /// </summary>
        private static readonly ITag host = Tag.CreateTagText(1000, TagRealm.Radio, "host");
        private static readonly ITag schedule = Tag.CreateTagText(1001, TagRealm.Radio, "schedule");
        private static readonly ITag slogan = Tag.CreateTagText(1002, TagRealm.Radio, "slogan");
        private static readonly ITag network = Tag.CreateTagText(1003, TagRealm.Radio, "network");
        /// <summary>
        /// show and station start a second block at 1100, leaving 1004 to 1099 unused.
        /// </summary>
        private static readonly ITag show = Tag.CreateTagText(1100, TagRealm.Radio, "show");
        private static readonly ITag station = Tag.CreateTagText(1101, TagRealm.Radio, "station");
    }

    /// <summary>
    /// Browse tag set: 2000 to 2017 for the first group, 2018 to 2031 for the new, recommended,
    /// top, local, exclusive and rising lists, and 2100 to 2103 for id, key, link and hint.
    /// </summary>
    internal class TagRealmBrowse : TagRealmBase, ITagRealmBrowse
    {
        /// <summary>
        /// Uses the parameterless base constructor and adds the three groups in the same order as
        /// their fields.
        /// </summary>
        public TagRealmBrowse(ITagManagerInitialiser aInitialiser)
        {
            // The first group of eighteen Add calls covers ids 2000 to 2017, though not in id
            // order: artists (2012) is added before mixes (2017) and sortable (2016) before more
            // (2005).
            Add(browseNew, aInitialiser);
            Add(rising, aInitialiser);
            Add(featured, aInitialiser);
            Add(purchased, aInitialiser);
            Add(favourites, aInitialiser);
            Add(sortable, aInitialiser);
            Add(more, aInitialiser);
            Add(genres, aInitialiser);
            Add(artists, aInitialiser);
            Add(mixes, aInitialiser);
            Add(userContent, aInitialiser);
            Add(playlists, aInitialiser);
            Add(popular, aInitialiser);
            Add(press, aInitialiser);
            Add(bestSellers, aInitialiser);
            Add(topAlbums, aInitialiser);
            Add(trending, aInitialiser);
            Add(editorPicks, aInitialiser);

            // Second group, ids 2018 to 2031; risingTracks is added before risingPlaylists
            // although its id, 2031, is the higher one.
            Add(newAlbums, aInitialiser);
            Add(newPlaylists, aInitialiser);
            Add(newTracks, aInitialiser);
            Add(recommendedAlbums, aInitialiser);
            Add(recommendedPlaylists, aInitialiser);
            Add(recommendedTracks, aInitialiser);
            Add(topTracks, aInitialiser);
            Add(localAlbums, aInitialiser);
            Add(localPlaylists, aInitialiser);
            Add(localTracks, aInitialiser);
            Add(exclusivePlaylists, aInitialiser);
            Add(risingAlbums, aInitialiser);
            Add(risingTracks, aInitialiser);
            Add(risingPlaylists, aInitialiser);

            // id, key, link and hint are added last and hold the 2100 to 2103 block.
            Add(id, aInitialiser);
            Add(key, aInitialiser);
            Add(link, aInitialiser);
            Add(hint, aInitialiser);
        }

        // ITagRealmBrowse
        public ITag New
        {
            // The property New returns browseNew; new is a C# keyword, so the field cannot use
            // that name without an @ prefix.
            get
            {
                return browseNew;
            }
        }
        public ITag More
        {
            get
            {
                return more;
            }
        }
        public ITag Rising
        {
            get
            {
                return rising;
            }
        }
        public ITag Featured
        {
            get
            {
                return featured;
            }
        }
        public ITag Purchased
        {
            get
            {
                return purchased;
            }
        }
        public ITag Sortable
        {
            get
            {
                return sortable;
            }
        }
        public ITag Genres
        {
            get
            {
                return genres;
            }
        }
        public ITag Mixes
        {
            get
            {
                return mixes;
            }
        }
        public ITag Artists
        {
            get
            {
                return artists;
            }
        }
        public ITag UserContent
        {
            get
            {
                return userContent;
            }
        }
        public ITag Playlists
        {
            get
            {
                return playlists;
            }
        }
        public ITag Popular
        {
            get
            {
                return popular;
            }
        }
        public ITag Press
        {
            get
            {
                return press;
            }
        }
        public ITag BestSellers
        {
            get
            {
                return bestSellers;
            }
        }
        public ITag TopAlbums
        {
            get
            {
                return topAlbums;
            }
        }
        public ITag Trending
        {
            get
            {
                return trending;
            }
        }
        public ITag EditorPicks
        {
            get
            {
                return editorPicks;
            }
        }
        /// <summary>
        /// Favourites is declared last among the first-group getters but its tag is id 2004.
        /// </summary>
        public ITag Favourites
        {
            get
            {
                return favourites;
            }
        }


        /// <summary>
        /// Id, Key, Link and Hint return the 2100 block; Id here is a browse tag (2100), separate
        /// from the container id tag (403).
        /// </summary>
        public ITag Id
        {
            get
            {
                return id;
            }
        }
        public ITag Key
        {
            get
            {
                return key;
            }
        }
        public ITag Link
        {
            get
            {
                return link;
            }
        }
        public ITag Hint
        {
            get
            {
                return hint;
            }
        }
        /// <summary>
        /// The getters for the second group follow the constructor's Add order, from NewAlbums
        /// through RisingPlaylists.
        /// </summary>
        public ITag NewAlbums
        {
            get
            {
                return newAlbums;
            }
        }
        public ITag NewPlaylists
        {
            get
            {
                return newPlaylists;
            }
        }
        public ITag NewTracks
        {
            get
            {
                return newTracks;
            }
        }
        public ITag RecommendedAlbums
        {
            get
            {
                return recommendedAlbums;
            }
        }
        public ITag RecommendedPlaylists
        {
            get
            {
                return recommendedPlaylists;
            }
        }
        public ITag RecommendedTracks
        {
            get
            {
                return recommendedTracks;
            }
        }
        public ITag TopTracks
        {
            get
            {
                return topTracks;
            }
        }
        public ITag LocalAlbums
        {
            get
            {
                return localAlbums;
            }
        }
        public ITag LocalPlaylists
        {
            get
            {
                return localPlaylists;
            }
        }
        public ITag LocalTracks
        {
            get
            {
                return localTracks;
            }
        }
        public ITag ExclusivePlaylists
        {
            get
            {
                return exclusivePlaylists;
            }
        }
        public ITag RisingAlbums
        {
            get
            {
                return risingAlbums;
            }
        }
        public ITag RisingTracks
        {
            get
            {
                return risingTracks;
            }
        }
        public ITag RisingPlaylists
        {
            get
            {
                return risingPlaylists;
            }
        }        

        /// <summary>
        /// Browse names mostly use lower case with underscores; the field browseNew carries the
        /// name "new".
        /// </summary>
        private static readonly ITag browseNew = Tag.CreateTagText(2000, TagRealm.Browse, "new");
        private static readonly ITag rising = Tag.CreateTagText(2001, TagRealm.Browse, "rising");
        private static readonly ITag featured = Tag.CreateTagText(2002, TagRealm.Browse, "featured");
        private static readonly ITag purchased = Tag.CreateTagText(2003, TagRealm.Browse, "purchased");
        private static readonly ITag favourites = Tag.CreateTagText(2004, TagRealm.Browse, "favourites");
        private static readonly ITag more = Tag.CreateTagText(2005, TagRealm.Browse, "more");
        private static readonly ITag genres = Tag.CreateTagText(2006, TagRealm.Browse, "genres");
        /// <summary>
        /// user_content (2007) is added in the constructor after mixes although mixes has id 2017.
        /// </summary>
        private static readonly ITag userContent = Tag.CreateTagText(2007, TagRealm.Browse, "user_content");
        private static readonly ITag playlists = Tag.CreateTagText(2008, TagRealm.Browse, "playlists");
        private static readonly ITag popular = Tag.CreateTagText(2009, TagRealm.Browse, "popular");
        private static readonly ITag press = Tag.CreateTagText(2010, TagRealm.Browse, "press");
        private static readonly ITag bestSellers = Tag.CreateTagText(2011, TagRealm.Browse, "best_sellers");
        private static readonly ITag artists = Tag.CreateTagText(2012, TagRealm.Browse, "artists");
        private static readonly ITag topAlbums = Tag.CreateTagText(2013, TagRealm.Browse, "top_albums");
        private static readonly ITag trending = Tag.CreateTagText(2014, TagRealm.Browse, "trending");
        /// <summary>
        /// editor_Picks is stored with this exact capitalisation as the name of id 2015.
        /// </summary>
        private static readonly ITag editorPicks = Tag.CreateTagText(2015, TagRealm.Browse, "editor_Picks");
        private static readonly ITag sortable = Tag.CreateTagText(2016, TagRealm.Browse, "sortable");
        private static readonly ITag mixes = Tag.CreateTagText(2017, TagRealm.Browse, "mixes");

        /// <summary>
        /// new_albums begins the second browse group at 2018, directly after mixes at 2017.
        /// </summary>
        private static readonly ITag newAlbums = Tag.CreateTagText(2018, TagRealm.Browse, "new_albums");
        private static readonly ITag newPlaylists = Tag.CreateTagText(2019, TagRealm.Browse, "new_playlists");
        private static readonly ITag newTracks = Tag.CreateTagText(2020, TagRealm.Browse, "new_tracks");
        private static readonly ITag recommendedAlbums = Tag.CreateTagText(2021, TagRealm.Browse, "recommended_albums");
        private static readonly ITag recommendedPlaylists = Tag.CreateTagText(2022, TagRealm.Browse, "recommended_playlists");
        private static readonly ITag recommendedTracks = Tag.CreateTagText(2023, TagRealm.Browse, "recommended_tracks");
        private static readonly ITag topTracks = Tag.CreateTagText(2024, TagRealm.Browse, "top_tracks");
        private static readonly ITag localAlbums = Tag.CreateTagText(2025, TagRealm.Browse, "local_albums");
        private static readonly ITag localPlaylists = Tag.CreateTagText(2026, TagRealm.Browse, "local_playlists");
        private static readonly ITag localTracks = Tag.CreateTagText(2027, TagRealm.Browse, "local_tracks");
        private static readonly ITag exclusivePlaylists = Tag.CreateTagText(2028, TagRealm.Browse, "exclusive_playlists");
        private static readonly ITag risingAlbums = Tag.CreateTagText(2029, TagRealm.Browse, "rising_albums");
        /// <summary>
        /// risingPlaylists takes 2030 and risingTracks 2031, opposite to their order in the
        /// constructor and among the getters.
        /// </summary>
        private static readonly ITag risingPlaylists = Tag.CreateTagText(2030, TagRealm.Browse, "rising_playlists");
        private static readonly ITag risingTracks = Tag.CreateTagText(2031, TagRealm.Browse, "rising_tracks");
        /// <summary>
        /// id, key, link and hint use the 2100 block, leaving 2032 to 2099 unused.
        /// </summary>
        private static readonly ITag id = Tag.CreateTagText(2100, TagRealm.Browse, "id");
        private static readonly ITag key = Tag.CreateTagText(2101, TagRealm.Browse, "key");
        private static readonly ITag link = Tag.CreateTagText(2102, TagRealm.Browse, "link");
        private static readonly ITag hint = Tag.CreateTagText(2103, TagRealm.Browse, "hint");
    }
} // namespace CyreTro.Os.App
