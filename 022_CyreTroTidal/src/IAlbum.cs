using System;



namespace CyreTro.Tidal
{
    /// <summary>
    /// Album data as exposed to callers; the streaming flags come from IStreamable.
    /// </summary>
    public interface IAlbum : IStreamable
    {
        uint Id { get; }
        string Title { get; }
        uint Duration { get; }
        uint NumberOfTracks { get; }
        uint NumberOfVolumes { get; }
        /// <summary>
        /// Null when the reply gives no release date.
        /// </summary>
        DateTime? ReleaseDate { get; }
        string Copyright { get; }
        string Type { get; }
        string Url { get; }
        string ReleaseYear { get; }
        string AlbumCover { get; }
        uint PartialNumberOfTracks { get; }
        string Genre { get; }
        string SalesStartDate { get; }
        bool SalesReady { get; }
        bool AlbumOnly { get; }

        // NOTE: Most of the Track objects returned are identical, only
        // the ID differs
        bool TrackOnly { get; }

        // NOTE: Appears to be popularCode in other objects.
        // Could be an enum.
        string PriceCode { get; }
        string Cover { get; }

        string ArtworkUri(EArtworkResolution aArtworkResolution);
        /// <summary>
        /// Asks for artwork at an explicit pixel size instead of a preset resolution.
        /// </summary>
        string ArtworkUri(uint aWidth, uint aHeight);

        string ArtistName { get; }
        /// <summary>
        /// Unlike Track.ArtistId, this is a number and not a string.
        /// </summary>
        uint ArtistId { get; }
        IRecordLabel RecordLabel { get; }
        ITidalMediaMetadata MediaMetadata { get; }

        DateTime? FavouritedAt { get; }
    }
}
