/*
 * Describes the now-playing screen model: current and next track text and artwork, Spotify
 * prompts, playback capability and display flags, volume, notifications and the commands a view
 * binds to. Volume and mute are offered both as current values and as observables, so a view can
 * read once or subscribe. DidChangeVisualState is the one method, through which the view reports
 * its fullscreen state back.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using System;

namespace bravarex.Core.NowPlaying.ViewModels
{
    public interface INowPlayingViewModel : IBravarexViewModel
    {
        #region Track Info properties

        string ArtworkUri { get; }

        /// <summary>
        /// Duration and Seconds are both uint, the same type CommandSeek takes as its argument.
        /// </summary>
        uint Duration { get; }

        string Subtitle { get; }

        string Subtitle2 { get; }

        string Subtitle3 { get; }

        string Title { get; }

        /// <summary>
        /// HasHintImage pairs with HintImageUrl, as HasNextInformation pairs with the Next
        /// properties below, letting a view test a flag before reading the value.
        /// </summary>
        bool HasHintImage { get; }

        string HintImageUrl { get; }

        #endregion Track Info properties

        #region Next properties

        bool HasNextInformation { get; }

        string NextTitle { get; }

        string NextSubtitle { get; }

        string NextSubtitle2 { get; }

        string NextArtworkUri { get; }

        #endregion Next properties

        bool HasAdditionalNotificationMessage { get; }
        string AdditionalNotificationMessage { get; }

        bool IsFromSpotify { get; }
        bool ShowInstallSpotify { get; }
        bool ShowOpenSpotify { get; }
        bool CanUseDatumNavigation { get; }

        #region Logic Commands

        IMvxCommand CommandShowActions { get; }

        IMvxCommand CommandDiscover { get; }

        IMvxCommand CommandShowArtworkView { get; }

        IMvxCommand CommandShowArtistView { get; }

        IMvxCommand CommandShowAlbumView { get; }

        IMvxCommand CommandOpenSpotify { get; }

        IMvxCommand CommandInstallSpotify { get; }

        #endregion Logic Commands

        #region Controls properties

        bool CanPause { get; }

        bool CanSeek { get; }

        bool CanSkip { get; }
        bool CanNext { get; }

        bool CanPrev { get; }

        bool CanStop { get; }

        bool CanRepeat { get; }

        bool CanShuffle { get; }

        bool HasPlayMode { get; }

        bool HasSourceControl { get; }
        bool IsRepeat { get; }
        bool IsShuffle { get; }

        uint Seconds { get; }
        /// <summary>
        /// ShowPlay, ShowPause and ShowStop are separate flags rather than one enum, so each button
        /// is toggled on its own.
        /// </summary>
        bool ShowPause { get; }
        bool ShowPlay { get; }
        bool ShowStop { get; }

        /// <summary>
        /// Gets the ratio of track progress for the needs of progress bars
        /// Ranges from 0 to 1
        /// </summary>
        double TimeProgress { get; }

        #endregion Controls properties

        #region Control Commands

        IMvxCommand CommandPlayBack { get; }

        IMvxCommand CommandPrevious { get; }

        IMvxCommand CommandNext { get; }

        IMvxCommand<uint> CommandSeek { get; }

        IMvxCommand CommandToggleShuffle { get; }

        IMvxCommand CommandToggleRepeat { get; }

        IMvxCommand CommandDismissCurrentNotification { get; }

        #endregion Control Commands

        /// <summary>
        /// The only settable member of the interface, so callers can assign the displayed
        /// notification directly.
        /// </summary>
        global::Core.Common.Notifications.INotification CurrentlyDisplayedNotification { get; set; }

        bool HasVolume { get; }
        uint Volume { get; }
        bool Mute { get; }

        /// <summary>
        /// Streams matching the Volume and Mute snapshots, plus a volume limit that has no snapshot
        /// property.
        /// </summary>
        IObservable<uint> ObservableVolume { get; }
        IObservable<uint> ObservableVolumeLimit { get; }
        IObservable<bool> ObservableMute { get; }

        IMvxCommand CommandShowVolume { get; }

        void DidChangeVisualState(bool fullscreen);

        #region VM State properties

        bool SourceHasMetadata { get; }

        #endregion VM State properties

        bool ShouldShowFullscreen { get; }

        /// <summary>
        /// Offered only as an observable, with no snapshot value.
        /// </summary>
        IObservable<bool> IsExternalSourceArtwork { get; }
    }
}
