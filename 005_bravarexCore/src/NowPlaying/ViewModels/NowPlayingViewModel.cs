/*
 * Presents the selected room's now-playing screen (track and up-next info, progress, volume,
 * transport buttons and notification state) mirrored from the app store. OnInitialized subscribes
 * UpdateViewModel to the store, filtered to changes in selected-room or streaming-service state.
 * It also caches the now-playing manager's metadata, which the navigation commands read, and
 * re-evaluates their CanExecute when it changes. Commands do not change state themselves; they
 * dispatch room, queue or tracking actions, or start multi-step navigations rooted at More and
 * Rooms. Artist and album links start a cooldown that disables the artwork, artist and album
 * commands, and subscriptions are released on Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using meldaTo;
using MvvmCross;
using CyreTro.Os.App;
using MvvmCross.Commands;
using Core.Common.Notifications;

using bravarex.Core.Navigation;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Queue.Store;
using bravarex.Core.Support.Analytics;
using bravarex.Core.ValueConverters;
using bravarex.Core.Support.Extensions;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.Actions.Model;

namespace bravarex.Core.NowPlaying.ViewModels
{

    public class NowPlayingViewModel : BravarexViewModelBase<DefaultViewModelParams>,
    INowPlayingViewModel
    {
        /// <summary>
        /// Milliseconds that the artwork, artist and album commands stay disabled after a linked
        /// navigation, as used by StartNavigationCooldown.
        /// </summary>
        public const int kNavigationCooldownPeriod = 2000;

        private bool navigationCoolingDown = false;

        private string artworkUri;
        public string ArtworkUri
        {
            get => artworkUri;
            private set
            {
                // Only an actual change, where SetProperty returns true, re-evaluates the artwork
                // command's availability.
                if (SetProperty(ref artworkUri, value)) CommandShowArtworkView?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Latest metadata from the now-playing manager, written only by the OnInitialized
        /// subscription. It is null until the first emission, and that keeps the actions, discover
        /// and artwork commands disabled.
        /// </summary>
        private IMediaMetadata currentlyPlayingMetadata;

        private uint duration;
        public uint Duration
        {
            get => duration;
            private set => SetProperty(ref duration, value);
        }

        private string subtitle;
        public string Subtitle
        {
            get => subtitle;
            private set
            {
                // Discover is enabled only with a non-blank subtitle, so a changed subtitle
                // re-raises its CanExecute.
                if (SetProperty(ref subtitle, value)) CommandDiscover?.RaiseCanExecuteChanged();
            }
        }

        private string subtitle2;
        public string Subtitle2
        {
            get => subtitle2;
            private set
            {
                if (SetProperty(ref subtitle2, value)) CommandDiscover.RaiseCanExecuteChanged();
            }
        }

        private string subtitle3;
        public string Subtitle3
        {
            get => subtitle3;
            private set => SetProperty(ref subtitle3, value);
        }

        private string title;
        public string Title
        {
            get => title;
            private set => SetProperty(ref title, value);
        }

        private bool hasNextInformation;
        public bool HasNextInformation
        {
            get => hasNextInformation;
            private set => SetProperty(ref hasNextInformation, value);
        }

        private string nextTitle;
        public string NextTitle
        {
            get => nextTitle;
            private set => SetProperty(ref nextTitle, value);
        }

        private string nextSubtitle;
        public string NextSubtitle
        {
            get => nextSubtitle;
            private set => SetProperty(ref nextSubtitle, value);
        }

        private string nextSubtitle2;
        public string NextSubtitle2
        {
            get => nextSubtitle2;
            private set => SetProperty(ref nextSubtitle2, value);
        }

        private string nextArtworkUri;
        public string NextArtworkUri
        {
            get => nextArtworkUri;
            private set => SetProperty(ref nextArtworkUri, value);
        }

        private string hintImageUrl;

        /// <summary>
        /// Derived from the hint URL; the HintImageUrl setter raises its change notification.
        /// </summary>
        public bool HasHintImage => !String.IsNullOrEmpty(HintImageUrl);

        public string HintImageUrl
        {
            get => hintImageUrl;
            private set
            {
                // HasHintImage and IsFromSpotify are both computed from the hint URL, so bindings
                // to them are told to refresh whenever it changes.
                if (SetProperty(ref hintImageUrl, value))
                {
                    RaisePropertyChanged(nameof(HasHintImage));
                    RaisePropertyChanged(nameof(IsFromSpotify));
                }
            }
        }

        private string additionalNotificationMessage;
        /// <summary>
        /// True with a non-empty message, or whenever IsFromSpotify holds, even if the message is
        /// empty.
        /// </summary>
        public bool HasAdditionalNotificationMessage => !String.IsNullOrEmpty(additionalNotificationMessage) || IsFromSpotify;
        public string AdditionalNotificationMessage
        {
            get => additionalNotificationMessage;
            private set
            {
                if (SetProperty(ref additionalNotificationMessage, value)) RaisePropertyChanged(nameof(HasAdditionalNotificationMessage));
            }
        }

        /// <summary>
        /// Asks the link manager for an album id linked to the current metadata; a null or empty id
        /// disables both artist and album navigation. It is computed on each read, so
        /// UpdateViewModel raises its change explicitly.
        /// </summary>
        public bool CanUseDatumNavigation => !string.IsNullOrEmpty(browseManager.LinkToManager.GetLinkedAlbumId(currentlyPlayingMetadata));

        /// <summary>
        /// Each write re-raises CanExecute for the three navigation commands that check this flag.
        /// StartNavigationCooldown writes true, and writes false again when its delay ends.
        /// </summary>
        public bool NavigationCoolingDown
        {
            get => navigationCoolingDown;
            set
            {
                navigationCoolingDown = value;
                CommandShowArtworkView.RaiseCanExecuteChanged();
                CommandShowArtistView.RaiseCanExecuteChanged();
                CommandShowAlbumView.RaiseCanExecuteChanged();
            }
        }

        private readonly IBrowseManager browseManager;

        /// <summary>
        /// Id of the selected room, refreshed by UpdateViewModel and sent with every room transport
        /// action.
        /// </summary>
        protected string roomId;

        public IMvxCommand CommandDiscover { get; }
        public IMvxCommand CommandShowActions { get; }
        public IMvxCommand CommandShowArtworkView { get; }
        public IMvxCommand CommandShowArtistView { get; }
        public IMvxCommand CommandShowAlbumView { get; }
        public IMvxCommand CommandOpenSpotify { get; }
        public IMvxCommand CommandInstallSpotify { get; }

        // Transport Controls
        private bool canPause;
        public bool CanPause
        {
            get => canPause;
            private set => SetProperty(ref canPause, value);
        }

        private bool canSeek;
        public bool CanSeek
        {
            get => canSeek;
            private set => SetProperty(ref canSeek, value);
        }

        public bool CanSkip => CanNext || CanPrev;

        private bool canNext;
        public bool CanNext
        {
            get => canNext;
            private set => SetProperty(ref canNext, value);
        }

        private bool canPrev;
        public bool CanPrev
        {
            get => canPrev;
            private set => SetProperty(ref canPrev, value);
        }

        private bool canStop;
        public bool CanStop
        {
            get => canStop;
            private set => SetProperty(ref canStop, value);
        }

        private bool hasPlayMode;
        public bool HasPlayMode
        {
            get => hasPlayMode;
            private set => SetProperty(ref hasPlayMode, value);
        }

        private bool hasSourceControl;
        public bool HasSourceControl
        {
            get => hasSourceControl;
            private set => SetProperty(ref hasSourceControl, value);
        }

        private bool isRepeat;
        public bool IsRepeat
        {
            get => isRepeat;
            private set => SetProperty(ref isRepeat, value);
        }

        private bool isShuffle;
        public bool IsShuffle
        {
            get => isShuffle;
            private set => SetProperty(ref isShuffle, value);
        }

        private uint seconds;
        public uint Seconds
        {
            get => seconds;
            private set => SetProperty(ref seconds, value);
        }

        /// <summary>
        /// Play shows for Stopped, Paused, or a null or blank state; Playing, Buffering, Waiting
        /// and unknown strings hide it. These Show flags read raw fields and have no setters, so
        /// UpdateViewModel raises their changes after updating the values they depend on.
        /// </summary>
        public bool ShowPlay => transportState == "Stopped" || transportState == "Paused" || String.IsNullOrWhiteSpace(transportState);

        public bool ShowPause => hasSourceControl && canPause && transportState == "Playing";

        /// <summary>
        /// Stop replaces Pause while Playing when the source cannot pause, and also appears while
        /// Buffering or Waiting. Both Pause and Stop also require source control.
        /// </summary>
        public bool ShowStop => hasSourceControl && ((transportState == "Playing" && (!CanPause)) || transportState == "Buffering" || transportState == "Waiting");


        private double timeProgress;
        public double TimeProgress
        {
            get => timeProgress;
            private set => SetProperty(ref timeProgress, value);
        }

        /// <summary>
        /// Raw transport state string copied from the store, such as Playing, Paused, Stopped,
        /// Buffering or Waiting. It drives the Show flags and the play/pause command.
        /// </summary>
        private string transportState;

        public IMvxCommand CommandPlayBack { get; private set; }
        public IMvxCommand CommandPrevious { get; private set; }
        public IMvxCommand CommandNext { get; private set; }
        public IMvxCommand<uint> CommandSeek { get; private set; }
        public IMvxCommand CommandToggleRepeat { get; private set; }
        public IMvxCommand CommandToggleShuffle { get; private set; }

        // Notifications
        public IMvxCommand CommandDismissCurrentNotification { get; }

        private INotification currentlyDisplayedNotification;
        public INotification CurrentlyDisplayedNotification
        {
            get => currentlyDisplayedNotification;
            set
            {
                // Dismiss is enabled only while a notification is shown, so every assignment
                // re-raises its CanExecute.
                currentlyDisplayedNotification = value;
                CommandDismissCurrentNotification.RaiseCanExecuteChanged();
            }
        }

        // Volume
        private uint volume;

        /// <summary>
        /// BehaviorSubjects replay their latest value to new subscribers. These start at default (0
        /// or false) until UpdateViewModel pushes room state.
        /// </summary>
        private readonly BehaviorSubject<uint> observableVolume = new BehaviorSubject<uint>(default);

        private readonly BehaviorSubject<uint> observableVolumeLimit = new BehaviorSubject<uint>(default);

        private readonly BehaviorSubject<Boolean> observableMute = new BehaviorSubject<Boolean>(default);

        /// <summary>
        /// Emits whether the current artwork came from the title converter rather than from the
        /// playing state; GetArtworkUri pushes it on every update.
        /// </summary>
        private readonly BehaviorSubject<Boolean> isExternalSourceArtwork = new BehaviorSubject<Boolean>(default);

        private bool hasVolume;
        public bool HasVolume
        {
            get => hasVolume;
            private set => SetProperty(ref hasVolume, value);
        }

        public uint Volume
        {
            get => volume;
            private set => SetProperty(ref volume, value);
        }

        public IObservable<uint> ObservableVolume => observableVolume;

        public IObservable<uint> ObservableVolumeLimit => observableVolumeLimit;

        public IObservable<Boolean> ObservableMute => observableMute;

        private bool mute;
        public bool Mute
        {
            get => mute;
            private set => SetProperty(ref mute, value);
        }

        /// <summary>
        /// Records the visual mode in navigation state by dispatching NavigateTo for NowPlaying,
        /// with root when fullscreen and an empty string otherwise.
        /// </summary>
        public void DidChangeVisualState(bool fullscreen)
        {
            var navigateImmediately = new NavigateTo("NowPlaying", fullscreen ? "root" : String.Empty);
            store.Dispatch(navigateImmediately);
        }

        public IMvxCommand CommandShowVolume { get; private set; }

        /// <summary>
        /// False both when metadata is null and when it has no entries.
        /// </summary>
        public bool SourceHasMetadata => currentlyPlayingMetadata?.Any() ?? false;

        /// <summary>
        /// A substring test on the hint image URL; seek, next, previous, repeat, shuffle and
        /// artwork navigation are all turned off while it holds.
        /// </summary>
        public bool IsFromSpotify => !String.IsNullOrEmpty(HintImageUrl) && HintImageUrl.Contains("spotify.connect");

        /// <summary>
        /// Installation is queried on every read, and UpdateViewModel re-raises both flags after
        /// each state update.
        /// </summary>
        public bool ShowInstallSpotify => IsFromSpotify && !SpotifyManager.IsSpotifyInstalled();
        public bool ShowOpenSpotify => IsFromSpotify && SpotifyManager.IsSpotifyInstalled();

        /// <summary>
        /// Repeat and shuffle need a play mode and are off whenever IsFromSpotify holds.
        /// </summary>
        public bool CanRepeat => HasPlayMode && !IsFromSpotify;

        public bool CanShuffle => HasPlayMode && !IsFromSpotify;

        private static TagManager tagManager = new TagManager();

        /// <summary>
        /// True when the metadata carries a non-null value under the audio URI tag.
        /// </summary>
        public bool SourceHasAudioUri => currentlyPlayingMetadata[tagManager.Audio.Uri]?.Value != null;

        public bool ShouldShowFullscreen => SourceHasMetadata && SourceHasAudioUri;

        public IObservable<bool> IsExternalSourceArtwork => isExternalSourceArtwork;

        private CompositeDisposable subscriptions;
        /// <summary>
        /// Disposing releases the store and metadata subscriptions together; nulling the field
        /// makes a repeated dispose do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                subscriptions?.Dispose();
                subscriptions = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resolves the browse manager from the IoC container and builds every command. The
        /// commands only dispatch or navigate; resulting state comes back through UpdateViewModel.
        /// </summary>
        public NowPlayingViewModel()
            : base()
        {
            subscriptions = new CompositeDisposable();

            browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();

            CommandPlayBack = new MvxCommand(() =>
            {
                // Without source control the button does nothing. While Playing it pauses if
                // possible, otherwise stops if possible; Buffering and Waiting can only stop;
                // Stopped and Paused play. Any other state, including null, is only logged.
                if (hasSourceControl)
                {
                    switch (transportState)
                    {
                        case "Playing":
                            {
                                if (canPause)
                                {
                                    Dispatch(new SelectedRoomPause(roomId));
                                }
                                else if (canStop)
                                {
                                    Dispatch(new SelectedRoomStop(roomId));
                                }
                            }
                            break;

                        case "Buffering":
                        case "Waiting":
                            {
                                if (canStop)
                                {
                                    Dispatch(new SelectedRoomStop(roomId));
                                }
                            }
                            break;

                        case "Stopped":
                        case "Paused":
                            {
                                Dispatch(new SelectedRoomPlay(roomId));
                            }
                            break;

                        default:
                            {
                                Mvx.IoCProvider.Resolve<ILog>().Write($"Unknown transport state: {transportState}\n");
                            }
                            break;
                    }
                }
            });

            CommandNext = new MvxCommand(() =>
            {
                // Source control is checked here because the CanExecute delegate looks only at
                // CanNext, which does not include it.
                if (hasSourceControl && canNext)
                {
                    Dispatch(new SelectedRoomNext(roomId));
                }
            }, () => CanNext);

            CommandPrevious = new MvxCommand(() =>
            {
                if (hasSourceControl && canPrev)
                {
                    Dispatch(new SelectedRoomPrevious(roomId));
                }
            }, () => CanPrev);

            // The seek target is an absolute position in seconds, sent together with the room id.
            CommandSeek = new MvxCommand<uint>((uint seconds) =>
            {
                if (CanSeek)
                {
                    Dispatch(new SelectedRoomSeekAbsolute(roomId, seconds));
                }
            }, _ => CanSeek);

            CommandShowVolume = new MvxCommand(() =>
            {
                // Builds a navigation chain of More, then Rooms, then the volume screen, ending
                // with Complete.
                NavigationService
                .StartMultiNavigation()
                .NavigateRoot("More")
                .NavigateRoot("Rooms")
                .NavigateTo("Volume", "volume")
                .Complete();
            });

            CommandShowActions = new MvxCommand(() =>
            {
                // Snapshots the current metadata and registers it under the NowPlaying key, the
                // same key later passed to ShowActions.
                var metadata = PresetActionsSnapshot.FromPreset(new MetadataPresetWrapper(currentlyPlayingMetadata));
                Mvx.IoCProvider.Resolve<IActionsSnapshotManager>().Register("NowPlaying", metadata);

                var eventInfo = new Dictionary<String, String>();
                eventInfo["ContentType"] = "NowPlaying";

                // Records an analytics event whose ContentType is NowPlaying before the navigation
                // starts.
                Dispatch(new TrackEvent("Actions", eventInfo));

                var navigationInfo = NavigateMetadataInformation.ShowActions("NowPlaying", "preset.NowPlaying");

                NavigationService
                    .StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateRoot("Rooms")
                    .NavigateInto(SourceHandler, navigationInfo)
                    .Complete();
            }, () => currentlyPlayingMetadata != null);

            CommandToggleRepeat = new MvxCommand(() =>
            {
                // Dispatches the negation of the last repeat value received from the store. The
                // field itself changes only when new store state arrives; shuffle below works the
                // same way.
                Dispatch(new QueueSetRepeat(!isRepeat));
            }, () => CanRepeat);

            CommandToggleShuffle = new MvxCommand(() =>
            {
                Dispatch(new QueueSetShuffle(!isShuffle));
            }, () => CanShuffle);

            CommandDiscover = new MvxCommand(() =>
            {
                // Discover prefers the artist page when linked navigation is available and not
                // cooling down. Otherwise it opens the discovery screen for the current metadata
                // under the current source handler.
                if (CommandShowArtistView.CanExecute())
                {
                    CommandShowArtistView.Execute();
                    return;
                }

                var preset = new MetadataPresetWrapper(currentlyPlayingMetadata);
                var navigationInfo = NavigateMetadataInformation.ShowInformation(preset, "preset.NowPlaying");

                NavigationService
                    .StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateRoot("Rooms")
                    .NavigateRoot(SourceHandler)
                    .NavigateInto("Discovery", navigationInfo)
                    .Complete();
            }, () => currentlyPlayingMetadata != null && !String.IsNullOrWhiteSpace(subtitle));

            CommandDismissCurrentNotification = new MvxCommand(() =>
            {
                Mvx.IoCProvider.Resolve<INotificationManager>().DismissNotification(CurrentlyDisplayedNotification.Id);
            }, () => CurrentlyDisplayedNotification != null);

            // Disabled while metadata is null, while IsFromSpotify holds, or during the navigation
            // cooldown.
            CommandShowArtworkView = new MvxCommand(() =>
            {
                // The default placeholder artwork has no larger version to show, so the command
                // returns without navigating.
                if (currentlyPlayingMetadata.GetHighResArtworkUri() == "res:Artwork.Default" ||
                    currentlyPlayingMetadata.GetHighResArtworkUri() == "res:ArtistImage.Default")
                    return;

                var preset = new MetadataPresetWrapper(currentlyPlayingMetadata);
                var navigationInfo = NavigateMetadataInformation.ShowArtwork(preset, "preset.NowPlaying");

                NavigationService
                    .StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateRoot("Rooms")
                    .NavigateInto("FullscreenArtwork", navigationInfo)
                    .Complete();
            }, () => currentlyPlayingMetadata != null && !IsFromSpotify && !NavigationCoolingDown);

            CommandShowArtistView = new MvxCommand(() =>
            {
                LinkToItem(EFetchByIdType.EFetchByIdArtist);
            }, () => CanUseDatumNavigation && !NavigationCoolingDown);

            CommandShowAlbumView = new MvxCommand(() =>
            {
                LinkToItem(EFetchByIdType.EFetchByIdAlbum);
            },
            () => CanUseDatumNavigation && !NavigationCoolingDown);

            CommandOpenSpotify = new MvxCommand(() => SpotifyManager.OpenSpotifyApp(), () => IsFromSpotify);
            CommandInstallSpotify = new MvxCommand(() => SpotifyManager.InstallSpotifyApp(), () => IsFromSpotify);
        }

        /// <summary>
        /// Sets the flag, then clears it in a continuation after kNavigationCooldownPeriod
        /// milliseconds. With 2000, a link tap disables the three navigation commands for about two
        /// seconds.
        /// </summary>
        private void StartNavigationCooldown()
        {
            NavigationCoolingDown = true;
            Task.Delay(kNavigationCooldownPeriod).ContinueWith(_ =>
            {
                NavigationCoolingDown = false;
            });
        }

        /// <summary>
        /// Looks up the linked album or artist id for the current metadata and picks a service key
        /// from the preset's source. Navigation happens only when both the id and the key are
        /// non-empty, and any other fetch type leaves the id empty. The cooldown starts either way,
        /// so an unresolved link still disables the commands briefly.
        /// </summary>
        private void LinkToItem(EFetchByIdType fetchType)
        {
            var preset = new MetadataPresetWrapper(currentlyPlayingMetadata);
            var fetchTypeName = fetchType.ToString();
            var itemId = string.Empty;

            switch (fetchType)
            {
                case EFetchByIdType.EFetchByIdAlbum:
                    {
                        // Attempt to fetch album
                        itemId = browseManager.LinkToManager.GetLinkedAlbumId(preset);
                    }
                    break;

                case EFetchByIdType.EFetchByIdArtist:
                    {
                        // Attempt to fetch artist
                        itemId = browseManager.LinkToManager.GetLinkedArtistId(preset);
                    }
                    break;
            }

            // Only the two sources tested below produce a key; metadata from any other source
            // never navigates.
            var streamingService = "";
            if (preset.IsFromTidal())
            {
                streamingService = "tidalhifi.com";
            }
            else if (preset.IsFromQobuz())
            {
                streamingService = "qobuz.com";
            }

            if (!string.IsNullOrEmpty(streamingService) && !string.IsNullOrEmpty(itemId))
            {
                // Attempt to navigate
                browseManager.LinkToManager.DoNavigateToLinkedItem(SourceHandler, streamingService, fetchType, itemId, true);
            }
            StartNavigationCooldown();
        }

        public override void OnInitialized()
        {
            // DistinctUntilChanged on an anonymous object compares its members with their own
            // equality. UpdateViewModel therefore runs only when the selected-room state or the
            // streaming-service state differs from the previous emission.
            var stateSub = store
                .DistinctUntilChanged(
                    state => new
                    {
                        selectedRoomState = state.SelectedRoom,
                        streamingServiceState = state.Browse.StreamingServiceState,
                    })
                .Subscribe(UpdateViewModel);
            subscriptions.Add(stateSub);

            var nowPlayingManager = Mvx.IoCProvider.Resolve<INowPlayingManager>();
            // Each distinct metadata value is cached first, then every command whose availability
            // may depend on it re-checks CanExecute.
            var metadataSub = nowPlayingManager.WhenCurrentlyPlayingMetadataChanges.DistinctUntilChanged().Subscribe((md) =>
            {
                currentlyPlayingMetadata = md;
                CommandShowActions.RaiseCanExecuteChanged();
                CommandDiscover.RaiseCanExecuteChanged();
                CommandShowArtworkView.RaiseCanExecuteChanged();
                CommandShowArtistView.RaiseCanExecuteChanged();
                CommandShowAlbumView.RaiseCanExecuteChanged();
                CommandOpenSpotify.RaiseCanExecuteChanged();
                CommandInstallSpotify.RaiseCanExecuteChanged();
            });
            subscriptions.Add(metadataSub);

            // The header text is looked up by key, with an English fallback.
            PageSubtitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("header_nowPlaying", "Now Playing");
        }

        /// <summary>
        /// The single path by which all commands send actions to the store.
        /// </summary>
        protected void Dispatch(Redux.IAction action)
        {
            store.Dispatch(action);
        }

        /// <summary>
        /// Copies the selected room's state into bindable properties. Order matters: HintImageUrl
        /// is set before GetCanNext, GetCanPrev and the seek logic read IsFromSpotify, and the
        /// flags are set before the derived Show properties are raised. An exception is logged, and
        /// the remaining assignments for that update are skipped.
        /// </summary>
        protected virtual void UpdateViewModel(AppState state)
        {
            try
            {
                var roomState = state.SelectedRoom;
                var playingState = roomState.PlayingState;
                this.roomId = roomState.Id;

                // Info
                this.transportState = roomState.TransportState.TransportState;

                this.Title = playingState.InfoTitle;
                this.Subtitle = playingState.InfoSubtitle;
                this.Subtitle2 = playingState.InfoSubtitle2;
                this.Subtitle3 = playingState.InfoQuality;
                // Artwork choice also pushes the external-source flag; see GetArtworkUri.
                this.ArtworkUri = GetArtworkUri(playingState.InfoTitle, playingState.ArtworkUri, playingState.AudioUri);

                // Up Next
                this.HasNextInformation = playingState.HasNextInformation;
                this.NextTitle = playingState.InfoTitleNext;
                this.NextSubtitle = playingState.InfoSubtitleNext;
                this.NextSubtitle2 = playingState.InfoSubtitle2Next;
                this.NextArtworkUri = playingState.ArtworkUriNext?.ToString() ?? String.Empty;

                // Hint Image Url
                this.HintImageUrl = playingState.HintImageUrl;

                // Timing
                this.Duration = playingState.Duration;
                this.Seconds = playingState.Seconds;
                // Progress is a fraction from 0 to 1: 90 of 240 seconds gives 0.375. A zero
                // duration yields 0 rather than dividing by zero.
                this.TimeProgress = Duration > 0 ? (double)Seconds / (double)Duration : 0;

                // Volume
                var volumeState = roomState.VolumeState;

                // Master volume takes precedence: when present, both the level and the mute come
                // from it, otherwise from the room's own volume.
                this.HasVolume = volumeState.HasMasterVolume || volumeState.HasVolume;

                var nextVolume = volumeState.HasMasterVolume ? volumeState.MasterVolume : volumeState.Volume;
                this.Volume = nextVolume;
                // Each value goes both to the bindable property and to its subject, for
                // subscribers of the observable.
                this.observableVolume.OnNext(nextVolume);
                this.observableVolumeLimit.OnNext(volumeState.VolumeLimit);

                var nextMute = volumeState.HasMasterVolume ? volumeState.MasterMute : volumeState.Mute;
                this.Mute = nextMute;
                this.observableMute.OnNext(nextMute);

                // Transport
                var transportState = roomState.TransportState;

                this.IsShuffle = transportState.Shuffle;
                this.IsRepeat = transportState.Repeat;

                this.HasPlayMode = transportState.HasPlayMode;
                this.HasSourceControl = roomState.SourceState.HasSourceControl;
                this.CanNext = GetCanNext(transportState, playingState); ;
                this.CanPrev = GetCanPrev(transportState, playingState);
                this.CanStop = transportState.CanStop;
                this.CanPause = transportState.CanPause;
                RaisePropertyChanged(nameof(ShowPlay));
                RaisePropertyChanged(nameof(ShowPause));
                RaisePropertyChanged(nameof(ShowStop));
                RaisePropertyChanged(nameof(SourceHasMetadata));
                RaisePropertyChanged(nameof(IsFromSpotify));
                RaisePropertyChanged(nameof(ShowInstallSpotify));
                RaisePropertyChanged(nameof(ShowOpenSpotify));
                RaisePropertyChanged(nameof(HasAdditionalNotificationMessage));
                RaisePropertyChanged(nameof(ShouldShowFullscreen));


                RaisePropertyChanged(nameof(CanUseDatumNavigation));

                // Deezer adjustment
                var isRmx = roomState.SourceState.SelectedSourceId.ToLowerInvariant().Contains("mix");
                var isDeezer = !String.IsNullOrEmpty(HintImageUrl) && HintImageUrl.Contains("deezer.com");
                var deezerStreamingServiceState = state.Browse.StreamingServiceState;
                // isDeezerFree is false when the service key is absent. Otherwise it needs
                // OAuthLogin and a status message containing free in any letter case.
                var isDeezerFree = deezerStreamingServiceState.ContainsKey("deezer.com")
                    && deezerStreamingServiceState["deezer.com"].ServiceState == StreamingService.EStreamingServiceState.OAuthLogin
                    && deezerStreamingServiceState["deezer.com"].StatusMessage.ToLowerInvariant().Contains("free");

                // For a source id containing mix (any case) together with the matching hint URL,
                // seeking is allowed unless isDeezerFree holds, and that case also shows a
                // localised subscribe message.
                if (isRmx && isDeezer)
                {
                    this.CanSeek = !isDeezerFree;
                    if (isDeezerFree)
                    {
                        AdditionalNotificationMessage = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("NowPlaying.Deezer.Subscribe", "Subscribe to Deezer Premium to get access to unlimited skips.");
                    }
                    else
                    {
                        AdditionalNotificationMessage = String.Empty;
                    }
                }
                else
                {
                    // Elsewhere, seeking follows the transport state but is off while
                    // IsFromSpotify holds, and any extra message is cleared.
                    this.CanSeek = !IsFromSpotify && transportState.CanSeek;
                    AdditionalNotificationMessage = String.Empty;
                }

                // CanNext and CanPrev were reassigned above, so their commands re-check
                // availability. Repeat and shuffle, derived from HasPlayMode and the hint URL, are
                // refreshed the same way.
                CommandNext.RaiseCanExecuteChanged();
                CommandPrevious.RaiseCanExecuteChanged();

                RaisePropertyChanged(nameof(CanRepeat));
                RaisePropertyChanged(nameof(CanShuffle));
                CommandToggleShuffle.RaiseCanExecuteChanged();
                CommandToggleRepeat.RaiseCanExecuteChanged();

            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILog>().With("CSNowPlayingViewModel", "UpdateViewModel").Write($"Error with CSNowPlayingViewModel Subscribe {e.Message}");
            }
        }


        /// <summary>
        /// With an audio URI, uses the playing state's artwork, or the default resource when it has
        /// none. With only a title, asks the title converter with defaultIfNotFound set and marks
        /// the artwork external; with neither, returns empty. Every call pushes the external flag
        /// to IsExternalSourceArtwork.
        /// </summary>
        private string GetArtworkUri(string infoTitle, Uri artworkUri, string audioUri)
        {
            string value;
            var isExternal = false;

            if (audioUri != null)
            {
                value = artworkUri != null ? artworkUri.ToString() : "res:Artwork.Default";
            }
            else if (!String.IsNullOrEmpty(infoTitle))
            {
                value = InputTitleToImageValueConverter.ConvertUnboxed(infoTitle, defaultIfNotFound: true);
                isExternal = true;
            }
            else
            {
                value = string.Empty;
            }

            isExternalSourceArtwork.OnNext(isExternal);

            return value;
        }

        /// <summary>
        /// Next is off without an audio URI or while IsFromSpotify holds; otherwise the transport
        /// state decides. This relies on HintImageUrl having been updated earlier in the same
        /// UpdateViewModel pass.
        /// </summary>
        private bool GetCanNext(SelectedRoomPlayingTransportState nextTransportState, SelectedRoomPlayingState playingState)
        {
            if (playingState.AudioUri == null || IsFromSpotify)
                return false;

            return nextTransportState.CanNext;
        }

        /// <summary>
        /// Applies the same rule as GetCanNext to the previous-track flag.
        /// </summary>
        private bool GetCanPrev(SelectedRoomPlayingTransportState nextTransportState, SelectedRoomPlayingState playingState)
        {
            if (playingState.AudioUri == null || IsFromSpotify)
                return false;

            return nextTransportState.CanPrev;
        }
    }
}
