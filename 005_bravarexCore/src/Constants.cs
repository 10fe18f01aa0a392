/*
 * Gathers the fixed strings the app shares: bottom-bar tab names, navigation and view keys, preset
 * source tags, streaming service IDs, stat keys, and the debug and release API base addresses.
 * Callers match against these values, so changing one changes what every comparison sees. The
 * service collections are built once when the type is initialised.
 */
using System.Collections.Generic;

namespace bravarex.Core
{
    public static class Constants
    {
        // tab items available in bottom bar
        public const string kTabRooms = "Rooms";
        public const string kTabBrowse = "Browse";
        public const string kTabQueue = "Queue";
        public const string kTabSearch = "Search";
        public const string kTabMore = "More";
        public const string kTabSourceNone = "No-Tab";

        // key of service view to go to
        public const string kNavServiceSelectRoomActionKey = "room";
        public const string kNavServiceSelectTabActionKey = "tab";
        public const string kNavServiceSelectSearchTagActionKey = "tag";
        public const string kNavServiceSelectViewActionKey = "view";

        // key of pin index to use
        public const string kInvokePinIndexActionKey = "pin";

        // options that can be sent to ViewService.NavigateToView()
        public const string kVolume = "Volume";
        public const string kNowPlaying = "NowPlaying";
        public const string kDiscovery = "Discovery";
        public const string kOnboarding = "Onboarding";
        public const string kActions = "Actions";
        public const string kMore = "More";
        public const string kConfiguration = "Configuration";
        public const string kContentSorting = "ContentSorting";
        public const string kFullscreenArtwork = "FullscreenArtwork";
        public const string kStreamingServiceLogin = "StreamingServiceLogin";

        // Navigation action keys
        public const string kNavAccount = "account";
        public const string kNavServiceViewArtist = "artist";

        /// <summary>
        /// Every preset source tag is the prefix "preset." followed by a source name.
        /// </summary>
        public const string kPresetSourceRadio = "preset.Radio";
        public const string kPresetSourcePin = "preset.Pin";
        public const string kPresetSourceQueue = "preset.Queue";
        public const string kPresetSourceHouse = "preset.House";
        public const string kPresetSourceNowPlaying = "preset.NowPlaying";

        /// <summary>
        /// These two IDs are reused in the music and internet radio lists below.
        /// </summary>
        public const string kRadioPresetId = @"radio";
        public const string kSpotifyConnectId = @"spotify.connect";

        /// <summary>
        /// A set, which makes membership tests fast. It holds six service IDs but not
        /// kSpotifyConnectId or kRadioPresetId, whereas each of those appears in one of the two
        /// lists below. Those lists are exposed only as IReadOnlyList.
        /// </summary>
        public readonly static HashSet<string> kStreamingServiceIds = new HashSet<string>()
        {
            "tidalhifi.com",
            "qobuz.com",
            "calmradio.com",
            "tunein.com",
            "deezer.com",
            "airable.radio"
        };

        /// <summary>
        /// List of all streaming services that are music services.
        /// </summary>
        public readonly static IReadOnlyList<string> MusicStreamingServices = new List<string> {
            "calmradio.com",
            "deezer.com",
            "qobuz.com",
            kSpotifyConnectId,
            "tidalhifi.com",
        };

        /// <summary>
        /// List of all streaming services that are internet radio.
        /// </summary>
        public readonly static IReadOnlyList<string> InternetRadioServices = new List<string> {
            kRadioPresetId,
            "airable.radio",
            "tunein.com",
        };

        // Stat related constants

        // IStateManager types 
        public const string kStatTypeBrowse = "Browse";
        public const string kStatTypePins = "Pins";
        public const string kStatTypeActions = "Actions";
        public const string kStatTypeRoom = "Room";

        public const string kSectionMoreTypeStatKey = "MoreSectionType";
        public const string kSectionContentTypeStatKey = "MoreSectionContentType";
        public const string kSectionMoreServiceIdStateKey = "MoreSectionService";
        /// <summary>
        /// A composite format string: string.Format with "Radio" gives
        /// "MoreRadioServiceSectionType".
        /// </summary>
        public const string kSectionMoreServiceTypeStatKeyFormat = "More{0}ServiceSectionType";
        public const string kStatNumberOfRooms = "NumberOfRooms";

        public const string kActionContentTypeStatKey = "ContentType";
        public const string kActionTypeStatKey = "ActionType";

        /// <summary>
        /// Holds the same string as kStatNumberOfRooms, so both constants name a single stat key.
        /// </summary>
        public const string kStatRoomCount = "NumberOfRooms";
        public const string kStatRoomProduct = "Product";

        public const string kIosAppId = "APP_STORE_ID";
        /// <summary>
        /// Both the debug and the release base address end in a slash.
        /// </summary>
        public const string kJalleNexUrlDebug = @"https://beta-api.audio-vendor.example/";
        public const string kJalleNexUrlRelease = @"https://api.audio-vendor.example/";
    }
}
