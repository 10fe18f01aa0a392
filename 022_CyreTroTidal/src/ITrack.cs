/*
 * Describes a track that is read-only apart from OriginalIndex, and adds streaming and ETag
 * behaviour from IStreamable and IETagObject.
 */
using System;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public interface ITrack : IStreamable, IETagObject
    {
        uint Id { get; }

        string Title { get; }

        uint Duration { get; }

        uint TrackNumber { get; }

        uint VolumeNumber { get; }

        string Version { get; }

        uint Popularity { get; }

        string Copyright { get; }

        string Description { get; }

        string Url { get; }

        string ReleaseDate { get; }

        string SalesStartDate { get; }

        bool SalesReady { get; }

        bool AlbumOnly { get; }

        string PriceCode { get; }

        ITrackMixes Mixes { get; }

        IRecordLabel RecordLabel { get; }

        ITidalMediaMetadata MediaMetadata { get; }

        string AlbumName { get; }

        /// <summary>
        /// AlbumId and ArtistId are strings, while GetAlbum and GetArtist take uint ids, so callers
        /// must parse these values first.
        /// </summary>
        string AlbumId { get; }

        string ArtistName { get; }

        string ArtistId { get; }

        /// <summary>
        /// Offers two ways to get artwork: a fixed EArtworkResolution, or an explicit width and
        /// height.
        /// </summary>
        string ArtworkUri(EArtworkResolution aResolution);

        string ArtworkUri(uint aWidth, uint aHeight);

        DateTime? FavouritedAt { get; }

        uint Index { get; }

        /// <summary>
        /// The only settable member. Index stays read-only, so OriginalIndex is the only position
        /// that can be changed through the interface.
        /// </summary>
        uint OriginalIndex { get; set; }
    }
}
