/*
 * Data shapes for the music service's JSON replies, read with Newtonsoft.Json: a few read-only
 * interfaces for tracks and their page, then classes whose JsonProperty attributes map snake_case
 * keys onto properties. Properties typed as interfaces carry a ConcreteTypeJsonConverter attribute
 * naming one of the classes here, so an album nests its artist, genre, image set, label and track
 * page, and a most-popular result nests items that each hold one Content. A key missing from the
 * JSON leaves its property at its initial value: null for references and nullable types, zero or
 * false otherwise, or the list created by an initializer. Properties marked JsonIgnore are never
 * filled from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using CyreTro.Os.App;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// A person credited on a track, with a numeric id; the album-side contributor classes below
    /// use string ids instead.
    /// </summary>
    public interface ITrackContributor
    {
        string Name { get; }
        long Id { get; }
    }

    /// <summary>
    /// Holds the only settable members among the interfaces in this file, so code that sees a track
    /// only as ITrack can still change these two values.
    /// </summary>
    public interface IStreamable
    {
        bool AllowStreaming { get; set; }
        long StreamStartDate { get; set; }
    }

    /// <summary>
    /// Apart from the two members inherited from IStreamable, everything here is read-only.
    /// Performers is one string, while Performer and Composer are contributor objects. PurchasedAt
    /// and FavouritedAt are nullable, so an absent value can be told apart from zero.
    /// </summary>
    public interface ITrack : IStreamable
    {
        string Id { get; }
        string Title { get; }
        string Version { get; }
        long Duration { get; }
        uint MaxBitDepth { get; }
        double MaxSamplingRate { get; }
        string Isrc { get; }
        string Performers { get; }
        ITrackContributor Performer { get; }
        ITrackContributor Composer { get; }
        IAlbum Album { get; }
        uint TrackNumber { get; }
        bool Previewable { get; }
        bool HiRes { get; }
        bool HiResPurchased { get; }
        ulong? PurchasedAt { get; }
        ulong? FavouritedAt { get; }
        string PlaylistTrackID { get; }
    }

    /// <summary>
    /// A page of tracks whose Offset, Limit and Total are long, whereas DeserializableFragment
    /// holds the same three counters as uint.
    /// </summary>
    public interface ITracks
    {
        long Offset { get; }
        long Limit { get; }
        long Total { get; }
        List<ITrack> TrackList { get; }
    }

    /// <summary>One page of a list as the service returns it.</summary>
    public class DeserializableFragment<T>
    {
        [JsonProperty("total")]
        public uint Total { get; set; }

        [JsonProperty("limit")]
        public uint Limit { get; set; }

        [JsonProperty("offset")]
        public uint Offset { get; set; }

        /// <summary>
        /// Stays null, not empty, when the reply has no "items" key, so callers that iterate it
        /// must check for null first.
        /// </summary>
        [JsonProperty("items")]
        public List<T> Items { get; set; }
    }

    /// <summary>
    /// Adds no members to Exception; the type alone carries the meaning.
    /// </summary>
    public class UnauthenticatedSessionException : Exception
    {
    }

    public class Genre : IGenre
    {
        [JsonProperty("id")] public long Id { get; set; }
        [JsonProperty("percent")] public double Percent { get; set; }
        [JsonProperty("color")] public string Color { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        /// <summary>
        /// Null when the JSON has no "path" key, because nothing initializes it.
        /// </summary>
        [JsonProperty("path")] public List<long> Path { get; set; }
    }

    public class AlbumImageSet : IAlbumImageSet
    {
        [JsonProperty("small")] public string Small { get; set; }
        [JsonProperty("large")] public string Large { get; set; }
        [JsonProperty("back")] public string Back { get; set; }
        /// <summary>
        /// Builds a new two-element array on each read, holding Small then Large; Back is left out.
        /// Missing sizes stay in the array as nulls, so a JSON object with only "large" yields {
        /// null, large }.
        /// </summary>
        public IEnumerable<string> Images => new[] { Small, Large };
    }

    public class ArtistImageSet : IArtistImageSet
    {
        [JsonProperty("small")] public string Small { get; set; }
        [JsonProperty("medium")] public string Medium { get; set; }
        [JsonProperty("large")] public string Large { get; set; }
        [JsonProperty("extralarge")] public string Extralarge { get; set; }
        [JsonProperty("mega")] public string Mega { get; set; }
        /// <summary>
        /// Always five entries in fixed order, from Small up to Mega. Any size the JSON lacks
        /// appears as a null entry rather than being skipped.
        /// </summary>
        public IEnumerable<string> Images => new[] { Small, Medium, Large, Extralarge, Mega };
    }

    public class AlbumContributor : IAlbumContributor
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("albums_count")] public long AlbumsCount { get; set; }
        /// <summary>
        /// Typed object, so any JSON value fits here, whereas AlbumArtist and Artist read "picture"
        /// as a string.
        /// </summary>
        [JsonProperty("picture")] public object Picture { get; set; }
        [JsonProperty("image")] public string Image { get; set; }
        [JsonProperty("albums_as_primary_artist_count")] public uint AlbumsAsPrimaryArtistCount { get; set; }
        /// <summary>
        /// Has no setter, so the serializer can only add to the list created here. It therefore
        /// starts empty and is never replaced by null.
        /// </summary>
        [JsonProperty("similar_artist_ids")] public List<uint> SimilarArtistIds { get; } = new List<uint>();
    }

    public class AlbumArtist : IAlbumArtist
    {
        [JsonProperty("image")] public string Image { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("albums_count")] public long AlbumsCount { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("picture")] public string Picture { get; set; }
    }

    public class ArtistsListElement : IArtistsListElement
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("roles")] public List<string> Roles { get; set; }
    }

    public class Biography : IBiography
    {
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
    }

    public class AudioInfo : IAudioInfo
    {
        [JsonProperty("replaygain_track_peak")] public double ReplaygainTrackPeak { get; set; }
        [JsonProperty("replaygain_track_gain")] public double ReplaygainTrackGain { get; set; }
    }

    /// <summary>The "article_ids" object: ids keyed by article type, whatever the case of the key.</summary>
    public class ArticleIds : Dictionary<string, long>, IArticleIds
    {
        /// <summary>
        /// The case-insensitive comparer makes "LLS", "lls" and "Lls" one key. For example, with
        /// {"LLS": 42} read into this dictionary, Lls returns 42.
        /// </summary>
        public ArticleIds() : base(StringComparer.OrdinalIgnoreCase) { }
        /// <summary>
        /// Each of these three returns 0 when its key is absent, so 0 cannot be told apart from a
        /// missing id. Callers needing that difference must look at the dictionary itself.
        /// </summary>
        public long Lls => TryGetValue("lls", out var id) ? id : 0;
        public long Smr => TryGetValue("smr", out var id) ? id : 0;
        public long Sm2 => TryGetValue("sm2", out var id) ? id : 0;
        /// <summary>
        /// Returns this same object, not a copy, so entries added through it also change Lls, Smr
        /// and Sm2.
        /// </summary>
        public IDictionary<string, long> ArticleIdsDictionary => this;
    }

    public class FavouritesSummary : IFavouritesSummary
    {
        /// <summary>
        /// Each list starts empty, so a reply that leaves out a key still gives an empty list. An
        /// explicit JSON null, however, goes through the setter and leaves the property null.
        /// </summary>
        [JsonProperty("albums")] public List<string> Albums { get; set; } = new List<string>();
        [JsonProperty("artists")] public List<string> Artists { get; set; } = new List<string>();
        [JsonProperty("tracks")] public List<string> Tracks { get; set; } = new List<string>();
        /// <summary>
        /// These expose the same list objects as IEnumerable, so readers through the interface see
        /// later changes to the lists.
        /// </summary>
        IEnumerable<string> IFavouritesSummary.Albums => Albums;
        IEnumerable<string> IFavouritesSummary.Artists => Artists;
        IEnumerable<string> IFavouritesSummary.Tracks => Tracks;
    }

    public class Artist : IArtist
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("albums_count")] public uint AlbumsCount { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>
        /// The attribute names ArtistImageSet as the class given to the converter for this
        /// interface-typed property. Biography below is read the same way.
        /// </summary>
        [JsonProperty("image"), JsonConverter(typeof(ConcreteTypeJsonConverter<ArtistImageSet>))] public IArtistImageSet Image { get; set; }
        [JsonProperty("picture")] public string Picture { get; set; }
        [JsonProperty("biography"), JsonConverter(typeof(ConcreteTypeJsonConverter<Biography>))] public IBiography Biography { get; set; }
        /// <summary>
        /// ItemConverterType applies the converter to each array element rather than to the array
        /// as a whole. The array is null when the key is absent.
        /// </summary>
        [JsonProperty("playlists", ItemConverterType = typeof(ConcreteTypeJsonConverter<Playlist>))] public IPlaylist[] Playlists { get; set; }
        [JsonProperty("albums_as_primary_composer_count")] public uint AlbumsAsPrimaryComposerCount { get; set; }
        [JsonProperty("albums_as_primary_artist_count")] public uint AlbumsAsPrimaryArtistCount { get; set; }
        /// <summary>
        /// Like AlbumContributor's list: no setter, starts empty, and can only be filled in place.
        /// </summary>
        [JsonProperty("similar_artist_ids")] public List<uint> SimilarArtistIds { get; } = new List<uint>();
        /// <summary>
        /// Carries no JsonProperty attribute and has no setter; it starts as an empty list.
        /// </summary>
        public List<ITrack> TracksAppearsOn { get; } = new List<ITrack>();
        [JsonProperty("favorited_at")] public uint? FavouritedAt { get; set; }
    }

    public class Album : IAlbum
    {
        [JsonProperty("maximum_bit_depth")] public uint MaximumBitDepth { get; set; }
        [JsonProperty("copyright")] public string Copyright { get; set; }
        [JsonProperty("product_url")] public string ProductUrl { get; set; }
        [JsonProperty("media_count")] public uint MediaCount { get; set; }
        [JsonProperty("product_sales_factors_weekly")] public double ProductSalesFactorsWeekly { get; set; }
        /// <summary>
        /// An album's artist and composer are read as AlbumContributor, while Content.Artist below
        /// uses AlbumArtist for the same "artist" key.
        /// </summary>
        [JsonProperty("artist"), JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumContributor>))] public IAlbumContributor Artist { get; set; }
        [JsonProperty("genres_list")] public List<string> GenresList { get; set; }
        [JsonProperty("created_at")] public long CreatedAt { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("released_at")] public long ReleasedAt { get; set; }
        [JsonProperty("product_sales_factors_monthly")] public double ProductSalesFactorsMonthly { get; set; }
        [JsonProperty("release_tags")] public List<object> ReleaseTags { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("duration")] public long Duration { get; set; }
        [JsonProperty("parental_warning")] public bool ParentalWarning { get; set; }
        [JsonProperty("artists", ItemConverterType = typeof(ConcreteTypeJsonConverter<ArtistsListElement>))] public List<IArtistsListElement> Artists { get; set; }
        [JsonProperty("popularity")] public long Popularity { get; set; }
        [JsonProperty("genre"), JsonConverter(typeof(ConcreteTypeJsonConverter<Genre>))] public IGenre Genre { get; set; }
        [JsonProperty("catchline")] public string Catchline { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("image"), JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumImageSet>))] public IAlbumImageSet Image { get; set; }
        /// <summary>
        /// A plain Dictionary with the default comparer, so lookups here are case-sensitive.
        /// Content.ArticleIds instead goes through the ArticleIds class and ignores case.
        /// </summary>
        [JsonProperty("article_ids")] public Dictionary<string, long> ArticleIds { get; set; }
        [JsonProperty("composer"), JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumContributor>))] public IAlbumContributor Composer { get; set; }
        [JsonProperty("upc")] public string Upc { get; set; }
        [JsonProperty("release_type")] public string ReleaseType { get; set; }
        [JsonProperty("label"), JsonConverter(typeof(ConcreteTypeJsonConverter<RecordLabel>))] public IRecordLabel RecordLabel { get; set; }
        [JsonProperty("product_sales_factors_yearly")] public double ProductSalesFactorsYearly { get; set; }
        [JsonProperty("qobuz_id")] public string QobuzId { get; set; }
        /// <summary>
        /// Typed object, so whatever JSON value appears is kept as is, whereas ITrack.Version is a
        /// string.
        /// </summary>
        [JsonProperty("version")] public object Version { get; set; }
        /// <summary>
        /// Goodies, Awards and Articles are JsonIgnore, so deserialization never sets them; they
        /// stay null until assigned in code.
        /// </summary>
        [JsonIgnore] public List<IGoody> Goodies { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("maximum_technical_specifications")] public string MaximumTechnicalSpecifications { get; set; }
        [JsonProperty("relative_url")] public string RelativeUrl { get; set; }
        [JsonProperty("product_type")] public string ProductType { get; set; }
        [JsonIgnore] public List<IAward> Awards { get; set; }
        [JsonProperty("subtitle")] public string Subtitle { get; set; }
        /// <summary>
        /// Filled from "tracks_count", not from a key named after the property.
        /// </summary>
        [JsonProperty("tracks_count")] public uint NumberOfTracks { get; set; }
        [JsonProperty("maximum_channel_count")] public long MaximumChannelCount { get; set; }
        [JsonProperty("maximum_sampling_rate")] public double MaximumSamplingRate { get; set; }
        [JsonIgnore] public List<IArticleOverview> Articles { get; set; }
        /// <summary>
        /// Nullable, so a reply without these dates leaves them null rather than at a default date.
        /// </summary>
        [JsonProperty("release_date_original")] public DateTimeOffset? ReleaseDateOriginal { get; set; }
        [JsonProperty("release_date_download")] public DateTimeOffset? ReleaseDateDownload { get; set; }
        [JsonProperty("release_date_stream")] public DateTimeOffset? ReleaseDateStream { get; set; }
        [JsonProperty("favorited_at")] public ulong? FavouritedAt { get; set; }
        [JsonProperty("purchasable")] public bool Purchasable { get; set; }
        [JsonProperty("purchased_at")] public ulong? PurchasedAt { get; set; }
        /// <summary>
        /// These flags are plain bool, so a missing key reads as false. Content keeps the same keys
        /// nullable so that absence stays visible.
        /// </summary>
        [JsonProperty("streamable")] public bool Streamable { get; set; }
        [JsonProperty("previewable")] public bool Previewable { get; set; }
        [JsonProperty("sampleable")] public bool Sampleable { get; set; }
        [JsonProperty("downloadable")] public bool Downloadable { get; set; }
        [JsonProperty("displayable")] public bool Displayable { get; set; }
        [JsonProperty("purchasable_at")] public long PurchasableAt { get; set; }
        [JsonProperty("streamable_at")] public long StreamableAt { get; set; }
        [JsonProperty("hires")] public bool HiRes { get; set; }
        [JsonProperty("hires_purchased")] public bool HiResPurchased { get; set; }
        [JsonProperty("hires_streamable")] public bool HiresStreamable { get; set; }
        /// <summary>
        /// The track page is read through the converter with Tracks as its class and exposed only
        /// as the read-only ITracks.
        /// </summary>
        [JsonProperty("tracks"), JsonConverter(typeof(ConcreteTypeJsonConverter<Tracks>))] public ITracks Tracks { get; set; }
    }

    public class MostPopular : IMostPopular
    {
        [JsonProperty("limit")] public long Limit { get; set; }
        [JsonProperty("offset")] public long Offset { get; set; }
        /// <summary>
        /// JsonIgnore, so it stays null after reading a reply.
        /// </summary>
        [JsonIgnore] public IAnalytics Analytics { get; set; }
        [JsonProperty("total")] public long Total { get; set; }
        /// <summary>
        /// Each element is read through the converter with Item, and Item in turn reads its
        /// "content" as Content.
        /// </summary>
        [JsonProperty("items", ItemConverterType = typeof(ConcreteTypeJsonConverter<Item>))] public List<IItem> Items { get; set; }
    }

    public class Item : IItem
    {
        /// <summary>
        /// Holds the kind of result as a string; Content holds the fields for every kind in one
        /// class.
        /// </summary>
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("content"), JsonConverter(typeof(ConcreteTypeJsonConverter<Content>))] public IContent Content { get; set; }
    }

    /// <summary>An artist, album, track or playlist in a most-popular result, in one shape.</summary>
    public class Content : IContent
    {
        /// <summary>
        /// Because one class covers every kind, most fields stay unset for a given item. For
        /// example, an artist fills Name and AlbumsCount, while Title and Isrc stay null.
        /// </summary>
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("picture")] public string Picture { get; set; }
        [JsonProperty("image"), JsonConverter(typeof(ConcreteTypeJsonConverter<ContentImage>))] public IContentImage Image { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("albums_count")] public uint AlbumsCount { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("maximum_bit_depth")] public uint MaximumBitDepth { get; set; }
        [JsonProperty("copyright")] public string Copyright { get; set; }
        [JsonProperty("performers")] public string Performers { get; set; }
        [JsonProperty("audio_info"), JsonConverter(typeof(ConcreteTypeJsonConverter<AudioInfo>))] public IAudioInfo AudioInfo { get; set; }
        [JsonProperty("performer"), JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))] public ITrackContributor Performer { get; set; }
        /// <summary>
        /// Goes through the ArticleIds class, so keys are matched ignoring case, and Lls, Smr and
        /// Sm2 give 0 for missing ids.
        /// </summary>
        [JsonProperty("article_ids"), JsonConverter(typeof(ConcreteTypeJsonConverter<ArticleIds>))] public IArticleIds ArticleIds { get; set; }
        [JsonProperty("album"), JsonConverter(typeof(ConcreteTypeJsonConverter<Album>))] public IAlbum Album { get; set; }
        [JsonProperty("work")] public object Work { get; set; }
        [JsonProperty("composer"), JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))] public ITrackContributor Composer { get; set; }
        [JsonProperty("isrc")] public string Isrc { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("duration")] public uint Duration { get; set; }
        [JsonProperty("parental_warning")] public bool ParentalWarning { get; set; }
        [JsonProperty("track_number")] public uint TrackNumber { get; set; }
        [JsonProperty("maximum_channel_count")] public long? MaximumChannelCount { get; set; }
        [JsonProperty("media_number")] public long? MediaNumber { get; set; }
        [JsonProperty("maximum_sampling_rate")] public double? MaximumSamplingRate { get; set; }
        [JsonProperty("favorited_at")] public uint? FavouritedAt { get; set; }
        [JsonProperty("release_date_original")] public DateTimeOffset? ReleaseDateOriginal { get; set; }
        [JsonProperty("release_date_download")] public DateTimeOffset? ReleaseDateDownload { get; set; }
        [JsonProperty("release_date_stream")] public DateTimeOffset? ReleaseDateStream { get; set; }
        [JsonProperty("release_date_purchase")] public object ReleaseDatePurchase { get; set; }
        /// <summary>
        /// Nullable so that kinds lacking a flag leave it null. For example, an item with no
        /// "streamable" key gives Streamable == null, not false.
        /// </summary>
        [JsonProperty("purchasable")] public bool? Purchasable { get; set; }
        [JsonProperty("streamable")] public bool? Streamable { get; set; }
        [JsonProperty("previewable")] public bool? Previewable { get; set; }
        [JsonProperty("sampleable")] public bool? Sampleable { get; set; }
        [JsonProperty("downloadable")] public bool? Downloadable { get; set; }
        [JsonProperty("displayable")] public bool? Displayable { get; set; }
        [JsonProperty("purchasable_at")] public long? PurchasableAt { get; set; }
        [JsonProperty("streamable_at")] public long? StreamableAt { get; set; }
        [JsonProperty("hires")] public bool? Hires { get; set; }
        [JsonProperty("hires_streamable")] public bool? HiresStreamable { get; set; }
        [JsonProperty("media_count")] public uint MediaCount { get; set; }
        /// <summary>
        /// Read as AlbumArtist, whose Picture is a string, unlike the AlbumContributor used by
        /// Album.
        /// </summary>
        [JsonProperty("artist"), JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumArtist>))] public IAlbumArtist Artist { get; set; }
        [JsonProperty("artists", ItemConverterType = typeof(ConcreteTypeJsonConverter<ArtistsListElement>))] public List<IArtistsListElement> Artists { get; set; }
        [JsonProperty("upc")] public string Upc { get; set; }
        [JsonProperty("released_at")] public long? ReleasedAt { get; set; }
        /// <summary>
        /// The "label" key goes to Label here but to RecordLabel on Album; both are read through
        /// the RecordLabel class.
        /// </summary>
        [JsonProperty("label"), JsonConverter(typeof(ConcreteTypeJsonConverter<RecordLabel>))] public IRecordLabel Label { get; set; }
        [JsonProperty("qobuz_id")] public string QobuzId { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("popularity")] public long? Popularity { get; set; }
        [JsonProperty("tracks_count")] public long? TracksCount { get; set; }
        [JsonProperty("genre"), JsonConverter(typeof(ConcreteTypeJsonConverter<Genre>))] public IGenre Genre { get; set; }
    }
}
