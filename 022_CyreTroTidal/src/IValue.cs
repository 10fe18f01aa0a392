/*
 * Describes one flat record with every member settable, spanning track, album, artist and playlist
 * fields. Most scalars are nullable, so a missing field reads as null rather than zero or false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public interface IValue
    {
        /// <summary>
        /// Id is a long? while ITrack.Id is a uint, so copying it across needs a null check and a
        /// range check. For example, 5000000000 fits here but not in a uint.
        /// </summary>
        long? Id { get; set; }

        string Title { get; set; }

        long? Duration { get; set; }

        double? ReplayGain { get; set; }

        double? Peak { get; set; }

        bool? AllowStreaming { get; set; }

        bool? StreamReady { get; set; }

        bool? AdSupportedStreamReady { get; set; }

        string StreamStartDate { get; set; }

        bool? PremiumStreamingOnly { get; set; }

        long? TrackNumber { get; set; }

        long? VolumeNumber { get; set; }

        string Version { get; set; }

        /// <summary>
        /// Popularity is a plain long, unlike the nullable scalars around it, so an absent value
        /// reads as 0.
        /// </summary>
        long Popularity { get; set; }

        string Copyright { get; set; }

        string Url { get; set; }

        string Isrc { get; set; }

        bool? Editable { get; set; }

        bool? Explicit { get; set; }

        string AudioQuality { get; set; }

        List<IArtist> Artists { get; set; }

        IAlbum Album { get; set; }

        long? NumberOfTracks { get; set; }

        long? NumberOfVideos { get; set; }

        long? NumberOfVolumes { get; set; }

        string ReleaseDate { get; set; }

        string Type { get; set; }

        Guid? Cover { get; set; }

        string VibrantColor { get; set; }

        Guid? VideoCover { get; set; }

        string Upc { get; set; }

        string Name { get; set; }

        string Picture { get; set; }

        List<IArtistRole> ArtistRoles { get; set; }

        Guid? Uuid { get; set; }

        string Description { get; set; }

        string LastUpdated { get; set; }

        string Created { get; set; }

        bool? PublicPlaylist { get; set; }

        Guid? Image { get; set; }

        Guid? SquareImage { get; set; }

        List<IArtist> PromotedArtists { get; set; }

        string LastItemAddedAt { get; set; }

        /// <summary>
        /// ImagePath and AdsUrl are typed object, so the interface does not fix what shape their
        /// content takes.
        /// </summary>
        object ImagePath { get; set; }

        Guid? ImageId { get; set; }

        object AdsUrl { get; set; }

        bool? AdsPrePaywallOnly { get; set; }
    }
}
