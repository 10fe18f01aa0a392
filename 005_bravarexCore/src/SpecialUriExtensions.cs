/*
 * Recognises image URLs by comparing them with special URIs that SpecialUri.MakeSpecialUri builds
 * once per service ID, when the type is initialised. Most service checks are case-insensitive
 * prefix tests, so a URI with extra text after the special one still matches. The radio preset,
 * cloud playlist and DS test checks need an exact, case-sensitive match.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core
{
    /// <summary>
    /// Extension methods for inspecting strings we know are likely to hold "special URIs"
    /// </summary>
    public static class SpecialUriExtensions
    {
        static readonly string kTidalLogoUri = SpecialUri.MakeSpecialUri("tidalhifi.com");
        static readonly string kTuneInLogoUri = SpecialUri.MakeSpecialUri("tunein.com");
        static readonly string kQobuzLogoUri = SpecialUri.MakeSpecialUri("qobuz.com");
        static readonly string kCalmRadioLogoUri = SpecialUri.MakeSpecialUri("calmradio.com");
        static readonly string kRadioPresetsLogoUri = SpecialUri.MakeSpecialUri("radio");
        /// <summary>
        /// Built from the cloud playlist ID constant rather than from a literal, so it follows that
        /// constant.
        /// </summary>
        static readonly string kCloudPlaylistsLogoUri = SpecialUri.MakeSpecialUri(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId);
        static readonly string kDeezerLogoUri = SpecialUri.MakeSpecialUri("deezer.com");
        static readonly string kAirableRadioLogoUri = SpecialUri.MakeSpecialUri("airable.radio");
        static readonly string kSpotifyLogoUri = SpecialUri.MakeSpecialUri("spotify.connect");
        static readonly string kDsTestImageUrl = SpecialUri.MakeSpecialUri("ds-setup-test");

        /// <summary>
        /// Calling any of the StartsWith or EndsWith checks on a null string throws
        /// NullReferenceException, whereas the equality checks simply return false.
        /// </summary>
        public static bool IsTuneInLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kTuneInLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsTidalLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kTidalLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCalmRadioLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kCalmRadioLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsQobuzLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kQobuzLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDeezerLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kDeezerLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsAirableRadioLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kAirableRadioLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSpotifyLogoUrl(this string imageUrl)
        {
            return imageUrl.StartsWith(kSpotifyLogoUri, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An exact ordinal comparison, so a change of case or any appended query fails to match.
        /// </summary>
        public static bool IsRadioPresetsLogoUrl(this string imageUrl)
        {
            return imageUrl == kRadioPresetsLogoUri;
        }

        public static bool IsCloudPlaylistsLogoUrl(this string imageUrl)
        {
            return imageUrl == kCloudPlaylistsLogoUri;
        }

        public static bool IsDsTestImageUrl(this string imageUrl)
        {
            return imageUrl == kDsTestImageUrl;
        }

        /// <summary>
        /// Delegates entirely to ExternalInputUri.IsExternalInputUri.
        /// </summary>
        public static bool IsExternalInputUrl(this string imageUrl)
        {
            return ExternalInputUri.IsExternalInputUri(imageUrl);
        }


        /// <summary>
        /// Tests only the end of the string: "...&amp;type=header" matches, but
        /// "...type=header&amp;x=1" does not.
        /// </summary>
        public static bool IsLogo(this string imageUrl)
        {
            return imageUrl.EndsWith("type=header", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsHint(this string imageUrl)
        {
            return imageUrl.EndsWith("type=hint", StringComparison.OrdinalIgnoreCase);
        }
    }
}
