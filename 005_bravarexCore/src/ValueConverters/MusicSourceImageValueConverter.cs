/*
 * Chooses the image for a music source. Ordinary absolute URLs pass through unchanged, while logo
 * URLs of known services and built-in sources are swapped for "res:" resource keys. The instance
 * members forward to the static Convert together with the SupportsSVG setting. That setting picks
 * between vector and raster artwork for one source.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters
{
    public class MusicSourceImageValueConverter : MvxValueConverter<string, string>
    {
        /// <summary>
        /// Defaults to true. Set it to false for clients that cannot draw vector images; it only
        /// changes the cloud playlists result.
        /// </summary>
        public bool SupportsSVG { get; set; } = true;

        protected override string? Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value, SupportsSVG);
        }

        public string? ConvertUnboxed(String value)
        {
            return Convert(value, SupportsSVG);
        }

        public static string? Convert(String value, bool supportsSVG)
        {
            // Null or empty input gives the default artwork key.
            if (String.IsNullOrEmpty(value))
            {
                return "res:Artwork.Default";
            }
    
            //  uri has already gone through MediaMetadataArtworkValueConverter and may be a local file uri.
            //  No need to modify.
            if (!SpecialUri.IsSpecialUri(value) && Uri.IsWellFormedUriString(value, UriKind.Absolute))
            {
                return value;
            }
    
            // Reached only by special URIs, or by values that are not well-formed absolute URIs.
            // Each service branch then checks whether the value asks for a logo or a hint
            // resource. A service URL that is neither falls out of its branch to the default
            // artwork at the end.
            if (value.IsCalmRadioLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.CalmRadio.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.CalmRadio.Hint";
                }
            }
            else if (value.IsQobuzLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.Qobuz.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.Qobuz.Hint";
                }
            }
            else if (value.IsTidalLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.Tidal.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.Tidal.Hint";
                }
            }
            else if (value.IsTuneInLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.TuneIn.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.TuneIn.Hint";
                }
            }
            else if (value.IsRadioPresetsLogoUrl())
            {
                // The radio presets source has a single logo, and the logo/hint check is skipped
                // for it.
                return "res:RadioPresets.Logo";
            }
            else if (value.IsCloudPlaylistsLogoUrl())
            {
                // Only this source depends on supportsSVG: false gives the raster key, true the
                // vector key.
                if (!supportsSVG)
                {
                    return "res:Playlists.Peldevio.Logo.Raster";
                }
                else
                {
                    return "res:Playlists.Peldevio.Logo.Vector";
                }
            }
            else if (value.IsDeezerLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.Deezer.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.Deezer.Hint";
                }
            }
            else if (value.IsAirableRadioLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.AirableRadio.Logo";
                }
                if (value.IsHint())
                {
                    return "res:Service.AirableRadio.Hint";
                }
            }
            else if (value.IsSpotifyLogoUrl())
            {
                if (value.IsLogo())
                {
                    return "res:Service.Spotify.Hint";
                }
                if (value.IsHint())
                {
                    return "res:Service.Spotify.Hint";
                }
            }
            // Unrecognised special URIs, malformed strings and service URLs that are neither logo
            // nor hint all end here.
            return "res:Artwork.Default";
        }
    }
}
