/*
 * Artist contract made up mostly of getters; only PictureID can be set through it. Artwork URIs
 * are requested either by a preset resolution or by an explicit width and height.
 */
using System;



namespace CyreTro.Tidal
{
    public interface IArtist
    {
        uint Id { get; }
        string Name { get; }
        string Url { get; }
        bool HasArtwork { get; }

        string PictureID { get; set; }

        IArtistMixes Mixes { get; }

        string ArtworkUri(EArtworkResolution aResolution);
        string ArtworkUri(uint aWidth, uint aHeight);

        DateTime? FavouritedAt { get; }
    }
}
