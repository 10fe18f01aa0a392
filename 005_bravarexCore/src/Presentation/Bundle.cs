/*
 * String constants for presentation hints, grouped into generic, tab, popover, modal and
 * transition entries, plus enums for modal presentation and transition styles. Being compile-time
 * strings, they fit the string-to-string dictionary that INavigationTransaction.EnqueueShow
 * accepts.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Presentation
{
    public static class Bundle
    {
        // Generic
        public const string kShowId = "Show";
        public const string kShowFullscreen = "Fullscreen";
        public const string kAnimationId = "Animation";
        /// <summary>
        /// "True" and "False" match what bool.ToString() returns, so a formatted bool compares
        /// equal to these.
        /// </summary>
        public const string kAnimationYes = "True";
        public const string kAnimationNo = "False";
        public const string kTypeId = "Type";
        public const string kTypeAlbum = "Album";
        public const string kTypeArtist = "Artist";
        public const string kTypePlaylist = "Playlist";
        public const string kTypeTrack = "Track";

        // Tabs
        public const string kTypeTab = "Tab";

        // Media Endpoint
        public const string kTypeMediaEndpoint = "mep";

        // Popover
        public const string kTypePopover = "Popover";
        public const string kPopoverSource = "Popover_Source";

        // Modal
        public const string kTypeModal = "Modal";
        public const string kTypeOnboarding = "Onboarding";
        public const string kIdId = "Id";

        // Tidal
        public const string kIdTidal = "Tidal";

        // Keys

        public const string kTabSourceId = "tab_source";

        // Utility Types
        public const string kTabSourceNone = "No-Tab";

        /// <summary>
        /// Holds the same text as kTypeModal, so the two are equal as strings.
        /// </summary>
        public const string kModalId = "Modal";
        public const string kModalSource = "Modal_Source";
        public const string kModalHalfHeight = "HalfHeight";
        public const string kModalHalfOrFullHeight = "HalfOrFullHeight";
        public const string kModalForm = "Form";
        public const string kModalPage = "Page";
        public const string kModalCustom = "Custom";
        public const string kModalInline = "Inline";
        public const string kModalDynamic = "Dynamic";
        public const string kModalInlineFullscreen = "InlineFullscreen";
        public const string kModalTransitionId = "ModalTransition";
        public const string kModalTransitionCoverVertical = "CoverVertical";
        public const string kModalTransitionFlipHorizontal = "FlipHorizontal";
        public const string kModalTransitionCrossDisolve = "Page";
        public const string kModalTransitionPartialCurl = "PartialCurl";

        public const string kLayerHint = "Layer_Hint";
    }

    /// <summary>
    /// default(EModalPresentationStyle) is Form, since Form is 0; InlineFullscreen ends the list at
    /// 6.
    /// </summary>
    public enum EModalPresentationStyle
    {
        Form = 0,
        Page,
        HalfHeightPage,
        HalfOrFullHeightPage,
        Custom,

        // Inline = stick it in as an overlay of the currently top of presentation stack
        Inline,
        InlineFullscreen
    }

    public enum EModalTransitionStyle
    {
        /// <summary>
        /// None comes last with value 4, so a default-initialised value is CoverVertical, not None.
        /// </summary>
        CoverVertical = 0,
        FlipHorizontal,
        CrossDisolve,
        PartialCurl,
        None
    }
}
