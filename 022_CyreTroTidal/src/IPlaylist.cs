/*
 * Playlist contract that also carries an ETag through IETagObject. Title, Description and
 * SquareArtworkId can be set through it; every other member is a getter. Artwork is requested
 * either by a preset resolution or by a width and height.
 */
using System;



namespace CyreTro.Tidal
{
    public interface IPlaylist : IETagObject
    {
        uint Id { get; }
        string Uuid { get; }
        string Title { get; set; }
        uint NumberOfTracks { get; }
        uint CreatorId { get; }
        string Description { get; set; }
        uint Duration { get; }
        bool HasArtwork { get; }

        DateTime? LastUpdated { get; }
        DateTime? Created { get; }

        // NOTE: I'm presuming this is either an enum of Public/Private
        string Type { get; }
        bool IsPublicPlaylist { get; }
        string Url { get; }
        string ArtworkUri(EArtworkResolution aResolution);
        /// <summary>
        /// Callers that omit isSquare pass true.
        /// </summary>
        string ArtworkUri(uint aWidth, uint aHeight, bool isSquare = true);

        string SquareArtworkId { get; set; }

        DateTime? FavouritedAt { get; }
    }
}
