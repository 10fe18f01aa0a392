/*
 * Named audio tag properties that sit on top of the name indexer inherited from ITagRealm, where
 * each one returns an ITag that carries its id, realm, names and flags such as IsKey, IsNumeric
 * and IsSearchable.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all audio realm tags.
    /// </summary>
    public interface ITagRealmAudio : ITagRealm
    {
        ITag Type { get; }
        ITag Description { get; }
        ITag Channels { get; }
        ITag Bitdepth { get; }
        ITag Samplerate { get; }
        ITag Bitrate { get; }
        ITag Duration { get; }
        ITag Codec { get; }
        ITag Artist { get; }
        /// <summary>
        /// Id tags such as ArtistId, AlbumId and RecordLabelId sit beside the matching name or
        /// title tags.
        /// </summary>
        ITag ArtistId { get; }
        ITag Bpm { get; }
        ITag Composer { get; }
        ITag Conductor { get; }
        ITag Disc { get; }
        ITag Genre { get; }
        ITag Grouping { get; }
        ITag Lyrics { get; }
        ITag Title { get; }
        ITag Track { get; }
        ITag Tracks { get; }
        ITag Year { get; }
        ITag Artwork { get; }
        ITag Uri { get; }
        ITag Weight { get; }
        ITag Availability { get; }
        ITag Isrc { get; }
        ITag PurchasedAt { get; }
        /// <summary>
        /// Album-scoped tags, separate from the track-level Title, Artist, Year, Genre and Artwork
        /// tags.
        /// </summary>
        ITag Album { get; }
        ITag AlbumId { get; }
        ITag AlbumTitle { get; }
        ITag AlbumArtistName { get; }
        /// <summary>
        /// Album artwork is given by its filename and codec, apart from the track-level Artwork
        /// tag.
        /// </summary>
        ITag AlbumArtworkFilename  { get; }
        ITag AlbumArtworkCodec { get; }
        ITag AlbumDiscs { get; }
        ITag AlbumYear { get; }
        ITag AlbumGenre { get; }
        ITag Playlist { get; }
        ITag Preview { get; }
        ITag Top { get; }
        ITag Book { get; }
        ITag Favourited { get; }
        ITag FavouritedAt { get; }
        ITag Podcast { get; }
        ITag Episode { get; }
        ITag Episodes { get; }
        ITag Provider { get; }
        ITag Discs { get; }
        ITag Work { get; }
        ITag Movement { get; }
        ITag Author { get; }
        ITag Narrator { get; }
        ITag Performer { get; }
        ITag Publisher { get; }
        ITag Published { get; }
        ITag RecordLabelId { get; }
        ITag RecordLabelName { get; }
        ITag Website { get; }
        ITag Location { get; }
        ITag Details { get; }
        ITag Rating { get; }
        ITag Extensions { get; }
        ITag MimeType { get; }
        ITag Mix { get; }
        ITag Language { get; }
        /// <summary>
        /// Artist biography is split across three tags: summary, content, and content with links.
        /// </summary>
        ITag ArtistBiographySummary { get; }
        ITag ArtistBiographyContent { get; }
        ITag ArtistBiographyContentWithLinks { get; }
        ITag RelatedArtistIDs { get; }
    }
}
