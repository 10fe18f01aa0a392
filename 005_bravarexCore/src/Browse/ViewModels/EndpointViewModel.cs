/*
 * Drives a page that lists the media items behind one endpoint, in one of three modes taken from
 * the parameters: browsing a datum, listing a tag, or matching a search tag. OnInitialized builds
 * a snapshot watcher and passes it to a data controller obtained from a factory. The controller's
 * state stream and the base class's snapshot state both feed UpdateViewModelState, which merges
 * them into one endpoint state, raises change notifications and tells the problem-solutions view
 * model what to show. Store subscriptions keep the selected room's availability and the default
 * play mode current, and the play, browse, actions, sorting and filtering commands read this
 * shared state. Filter text is debounced before it reaches the controller, and Dispose tears down
 * each subscription and detaches the watcher from the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common.Snapshots.DataControllers;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Support.Analytics;
using bravarex.Core.Support.Extensions;
using MvvmCross;

namespace bravarex.Core.Browse.ViewModels
{
    using System.Reactive.Subjects;

    using bravarex.Core.Browse.ViewModels.ProblemSolutions;
    using bravarex.Core.Browse.Store;
    using bravarex.Core.Common;
    using bravarex.Core.Common.ViewModels;
    using bravarex.Core.Navigation;
    using bravarex.Core.NowPlaying;
    using bravarex.Core.Pins.RootPins;
    using bravarex.Core.Settings;
    using MvvmCross.Commands;
    using CyreTro.Os.App;
    using Redux;
    using StreamingService;

    /// <summary>
    /// Generic over its parameter type so subclasses can supply their own parameters. Everything it
    /// reads from them, such as the endpoint ID, action, datum, tag IDs and display flags, comes
    /// through the IEndpointViewModelParams constraint.
    /// </summary>
    public abstract class EndpointViewModel<TVMParams> : SnapshotViewModel<IMediaDatum, TVMParams>,
        IEndpointViewModel
        where TVMParams : class, IEndpointViewModelParams
    {
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Turns the base class's snapshot states into endpoint states. It is consulted only when
        /// the data controller reports none of NoEndpoint, Loading or Error. Initial maps to
        /// Loading, so a page whose snapshot has not arrived yet shows as loading. A snapshot state
        /// missing from this map would make the indexer in UpdateViewModelState throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ESnapshotViewModelState, EEndpointViewModelState> snapshotToEndpointViewModelStateMap = new()
        {
            { ESnapshotViewModelState.Initial, EEndpointViewModelState.Loading },
            { ESnapshotViewModelState.Error, EEndpointViewModelState.Error },
            { ESnapshotViewModelState.Empty, EEndpointViewModelState.Empty },
            { ESnapshotViewModelState.Contents, EEndpointViewModelState.Contents },
        };

        /// <summary>
        /// Decides item equality for CompareSnapshotItems. It is built from tagManager, so the
        /// constructor creates it after the tag manager.
        /// </summary>
        private readonly MediaDatumComparer datumComparer;
        private readonly IDataControllerFactory dataControllerFactory;
        /// <summary>
        /// Holds the current endpoint state and its message. It is constructed with DidMoveToState
        /// as its callback, and that callback is how state moves become property notifications and
        /// ObservableState values.
        /// </summary>
        private readonly IViewModelStateComponent<EEndpointViewModelState> viewModelState;

        /// <summary>
        /// Resolved on first use, which happens only inside work that TrackFavouritesStats
        /// schedules.
        /// </summary>
        private Lazy<ITrackingManager> tracker = new(() => Mvx.IoCProvider.Resolve<ITrackingManager>());

        /// <summary>
        /// Milliseconds the FilterTerm setter waits after the latest change before pushing the term
        /// to the controller.
        /// </summary>
        private const int kFilterThrottleDuration = 500;

        protected readonly ITagManager tagManager;
        protected readonly IBrowseManager browseManager;
        protected readonly IWatchableThread watchableThread;
        private readonly INowPlayingManager nowPlayingManager;
        protected readonly global::Core.Common.Notifications.INotificationManager notificationManager;
        /// <summary>
        /// Reset on every FilterTerm change, so only the last delay in a burst of changes survives
        /// to run ApplyFiltering.
        /// </summary>
        private readonly ResetableCancellationTokenSource filterTermThrottleCTS = new();

        protected IProxyMediaEndpoint endpoint;
        protected IPlaybackController playbackController;
        /// <summary>
        /// Created in OnInitialized and nulled in Dispose, so the methods that use it check for
        /// null first.
        /// </summary>
        protected IUpdateableProblemSolutionViewModel problemSolutionsViewModel;

        /// <summary>
        /// Recomputed from the store whenever the available rooms change. SetUnavailable uses it to
        /// choose which message to show.
        /// </summary>
        private bool selectedRoomAvailable;
        /// <summary>
        /// Set by UpdateProblemsSolutionsViewModel: true for an error with a known endpoint, false
        /// when the endpoint is missing.
        /// </summary>
        private bool hasRetry;

        private IDisposable endpointWatcher;
        private IDataController dataController;
        private IDisposable selectedRoomWatcher;
        private IDisposable defaultPlayModeWatcher;
        private IDisposable dataControllerStateWatcher;
        /// <summary>
        /// Produced by the subclass through CreateSnapshotWatcher and passed to the data
        /// controller, which fills it. GetCurrentSnapshot reads its latest value.
        /// </summary>
        private ISnapshotWatcher<IMediaDatum> snapshotWatcher;
        
        // cached endpoint info
        private EMediaEndpointType endpointType;
        /// <summary>
        /// Both stay Unknown until GetEndpointTypes finds this endpoint in the store cache. After
        /// that the cached pair is kept.
        /// </summary>
        private EMediaEndpointSubType endpointSubtype;

        /// <summary>
        /// Latest value pushed by the controller's State stream. UpdateViewModelState checks it
        /// before it looks at the snapshot state.
        /// </summary>
        private EDataControllerState currentControllerState;
        
        /// <summary>
        /// Mirrors the store setting. The Browse and Match play command reads it each time it runs.
        /// </summary>
        private EDefaultPlayModePreference defaultPlayModePreference;

        private string filterTerm;
        private bool filterModeActive;
        /// <summary>
        /// Backing field for Hint. It holds the endpoint's artwork, which Hint returns only for
        /// endpoints that are not in the streaming-service list.
        /// </summary>
        private string artwork;

        public EndpointViewModel()
        {
            // Dependencies that do not need Parameters are set up here. The playback controller,
            // the problem-solutions view model and the data controller need the endpoint ID or
            // action, so they wait for OnInitialized.
            tagManager = new TagManager();
            datumComparer = new MediaDatumComparer(tagManager);

            // Both the subject and the component start at Loading, so bindings and subscribers see
            // a loading page until the first controller or snapshot state arrives.
            ObservableState = new BehaviorSubject<EEndpointViewModelState>(EEndpointViewModelState.Loading);
            viewModelState = new ViewModelStateComponent<EEndpointViewModelState>(EEndpointViewModelState.Loading,
                DidMoveToState);

            disposeHandler = new DisposeHandler();
            browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();
            watchableThread = Mvx.IoCProvider.Resolve<IWatchableThread>();
            notificationManager = Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();

            nowPlayingManager = Mvx.IoCProvider.Resolve<INowPlayingManager>();

            dataControllerFactory = Mvx.IoCProvider.Resolve<IDataControllerFactory>();

            // don't resolve these to zero until we try to resolve our NP metadata - otherwise we don't know the endpoint ID so cannot get the room type
            endpointType = EMediaEndpointType.Unknown;
            endpointSubtype = EMediaEndpointSubType.Unknown;
            
            // CommandPlay and CommandShufflePlay are not created here, because they need the
            // playback controller and EndpointAction. They are null until OnInitialized runs.
            CommandBrowse = new MvxCommand<IMediaDatum>(Browse);
            CommandDiscover = new MvxCommand<IMediaDatum>(ShowInformation);
            CommandShowActions = new MvxCommand<IMediaDatum>(ShowActions);
            CommandShowSortingOptions = new MvxCommand(ShowSortingOptions, () => CanPerformContentSorting);
            // Clears the filter at once, without the debounce, before the base back navigation
            // runs.
            CommandNavigateBack = new MvxCommand(() =>
            {
                ClearFilterInstantaneously();
                base.CommandNavigateBack.Execute();
            });
            // The reload is skipped when the controller has not been created yet or has been
            // released by Dispose.
            CommandRetry = new MvxCommand(() =>
            {
                dataController?.Reload();
            });
            CommandShowArtworkView = new MvxCommand(() =>
            {
                string artworkUri = Datum.GetHighResArtworkUri();
                // Placeholder artwork has nothing to enlarge, so the command returns without
                // navigating for these two resource URIs.
                if (artworkUri == "res:Artwork.Default" || artworkUri == "res:ArtistImage.Default")
                {
                    return;
                }
                var navigationDescription = NavigateMetadataInformation.ShowArtwork(Datum, MediaEndpointId);
                // Moves through the More and Rooms roots, then pushes the fullscreen artwork page
                // with a description built from the page datum and endpoint.
                NavigationService.StartMultiNavigation()
                                 .NavigateRoot("More")
                                 .NavigateRoot("Rooms")
                                 .NavigateInto("FullscreenArtwork", navigationDescription)
                                 .Complete();
            });
            // CanExecute is true only when a linked artist ID exists for the page datum. Datum is
            // read from Parameters, so OnInitialized raises CanExecuteChanged once they are
            // available.
            CommandShowArtistView = new MvxCommand(() =>
            {
                EFetchByIdType type = EFetchByIdType.EFetchByIdArtist;
                string artistId = browseManager.LinkToManager.GetLinkedArtistId(Datum);
                browseManager.LinkToManager.DoNavigateToLinkedItem(SourceHandler, MediaEndpointId, type, artistId, false);
            }, () => !string.IsNullOrEmpty(browseManager.LinkToManager.GetLinkedArtistId(Datum)));

            // Executable only while the controller allows filtering. UpdateSnapshot re-raises
            // CanExecuteChanged because that permission can change with each snapshot.
            CommandEngageFilterMode = new MvxCommand(() => { FilterModeActive = true; }, () => CanPerformContentFiltering);

            // this command is deliberately always executable, as we wish to give the user an opportunity to click it,
            // so we can display to them the reason they can't clear the Filter Term.
            CommandClearFilter = new MvxCommand(() => { FilterTerm = string.Empty; }, () => true);
            CommandShowFeatureDisabledMessage = new MvxCommand(() =>
            {
                // keep this up to date with DataControllerFactory
                string template = Datum.IsFromQobuz() ?
                    textProvider.Text("Feature.Disabled.Qobuz.FormatString", "This feature is limited to a maximum of {0} items, to comply with Qobuz integration requirements. Item count is {1}.") :
                    textProvider.Text("Feature.Disabled.Generic.FormatString", "This feature is limited to a maximum of {0} items. Item count is {1}.");

                // A missing controller, or one that cannot filter or sort, contributes 0. The
                // message shows the smaller limit: with a filter limit of 2000 and a sort limit of
                // 1000 it shows 1000, and when either feature is unavailable the minimum is 0.
                int filterMaxCount = !dataController?.CanPerformContentFiltering ?? true
                    ? 0
                    : dataController.FilteringDataController.MaxItemCountForFiltering;
                int sortMaxCount = !dataController?.CanPerformContentSorting ?? true
                    ? 0
                    : dataController.SortingDataController.MaxItemCountForSorting;
                int maxItemCount = Math.Min(filterMaxCount, sortMaxCount);
                // A null snapshot or total is passed as a null argument, which string.Format
                // renders as an empty string in place of {1}.
                var notificationText = string.Format(
                    template,
                    maxItemCount, Snapshot?.Snapshot?.Total);

                var builder = new global::Core.Common.Notifications.NotificationBuilder(
                    this, 
                    notificationText, 
                    global::Core.Common.Notifications.ENotificationDuration.Extended,
                    () => store);
                notificationManager.ShowNotification(builder.Build());

                // Records the disabled-feature event. TrackFavouritesStats acts only on non-empty
                // favourites pages from the two recognised streaming services.
                TrackFavouritesStats(Snapshot, true); 
            });
        }

        public override void OnInitialized()
        {
            // The title comes out empty when the endpoint is not in the store cache yet.
            // UpdateMediaEndpoint calls this again once the endpoint is reported present.
            UpdatePageTitle();
            this.PageSubtitle = Parameters.Title;

            // UpdateProblemsSolutionsViewModel does nothing while this is null, so it is created
            // before the controller subscription that triggers state updates.
            problemSolutionsViewModel = new ProblemSolutionsViewModel(this, store, log, Mvx.IoCProvider.Resolve<ILocalisedTextProvider>());

            playbackController =
                new PlaybackController(MediaEndpointId, browseManager, textProvider, notificationManager, store,
                    watchableThread, tagManager);

            // Datum is read from Parameters, which only become available now, so bindings are told
            // to re-read the support flags and the artist command's CanExecute.
            RaisePropertyChanged(() => SupportsContentSorting);
            RaisePropertyChanged(() => SupportsContentFiltering);
            CommandShowArtistView.RaiseCanExecuteChanged();

            // looking back, it make a bit more sense to instantiate these objects upward rather than calling down from the base class down into our override simply
            // to allow full customisation of a specific instance of this.
            snapshotWatcher = CreateSnapshotWatcher();
            // The watcher has to exist first because the controller receives it at creation. An
            // unsupported action throws here, so nothing after this point is set up.
            dataController = CreateDataController(snapshotWatcher);

            // Every controller state change re-derives the page state. Exceptions are caught and
            // logged here instead of escaping from the subscriber.
            dataControllerStateWatcher = dataController.State.Subscribe(s =>
            {
                try
                {
                    currentControllerState = s;
                    // Controller states carry no text of their own. The message is used only on
                    // the snapshot-state branch of UpdateViewModelState.
                    UpdateViewModelState(String.Empty);
                }
                catch (Exception ex)
                {
                    log.With(nameof(EndpointViewModel<TVMParams>), "OnDataControllerStateChanged")
                        .Write("Failed to udpate ViewModel state.", ex);
                }
            });

            // UpdateMediaEndpoint is called when this ID's endpoint appears, disappears or
            // changes. The returned handle is released in Dispose.
            endpointWatcher = Mvx.IoCProvider.Resolve<IEndpointAvailabilityManager>()
                                 .SubscribeForChangesOn(MediaEndpointId, UpdateMediaEndpoint);

            // With a datum, that item is shuffled at once. Without one, the whole current snapshot
            // is shuffled on the watchable thread, and the work is skipped if the page has been
            // disposed by then. CanExecute falls back to the page datum when none is given.
            CommandShufflePlay = new MvxCommand<IMediaDatum>(d =>
            {
                log.With(nameof(EndpointViewModel<TVMParams>), nameof(CommandPlay))
                   .Write("Command ShufflePlay\nPlaybackController: {0}\nSnapshot: {1}", playbackController != null,
                          Snapshot != null);

                if (d != null)
                {
                    playbackController.ShufflePlay(d);
                    return;
                }

                watchableThread.ScheduleWhenNotDisposed(disposeHandler,
                    () => { playbackController.ShufflePlay(Snapshot.Snapshot); });
            }, d =>
            {
                var datum = d ?? Datum;
                return playbackController.CanPlay(datum);
            });

            // Browse and Match get a play command that follows the default play mode, and List
            // gets the simpler one below. Any other action has already thrown in
            // CreateDataController, so CommandPlay is always set once initialisation gets this
            // far.
            if (EndpointAction is EEndpointAction.Browse or EEndpointAction.Match)
            {
                CommandPlay = new MvxCommand<IMediaDatum>(d =>
                {
                    log.With(nameof(EndpointViewModel<TVMParams>), nameof(CommandPlay))
                       .Write(
                           "[Browse/Match] Command Play\nPlaybackController: {0}\nSnapshot: {1}\nDatum: {2}",
                           playbackController != null,
                           Snapshot != null, d != null);

                    if (d != null)
                    {
                        // Match pages always play the tapped item now, while Browse pages follow
                        // the stored preference. With PlayFromHere on a radio station the action
                        // falls back to PlayNow, because SupportsPlayFromHere is false for
                        // stations and mixes. An unrecognised preference throws before anything
                        // plays.
                        var playMode = EndpointAction == EEndpointAction.Match ?
                            EDefaultPlayModePreference.PlayNow : defaultPlayModePreference;
                        Action then = playMode switch
                        {
                            EDefaultPlayModePreference.PlayNow => () => { playbackController.PlayNow(d); }
                            ,
                            EDefaultPlayModePreference.PlayFromHere => SupportsPlayFromHere(d)
                                ? () => { playbackController.PlayFromHere(d, Snapshot.Snapshot); }
                                : () => { playbackController.PlayNow(d); }
                            ,
                            _ => throw new ArgumentException("Default playback mode not recognised"),
                        };

                        var action = then;

                        // A datum the playback controller cannot play is ignored without any
                        // message.
                        if (playbackController.CanPlay(d))
                        {
                            action();
                        }

                        return;
                    }

                    // Without a datum the whole current snapshot is played, directly on the
                    // calling thread, whereas the List command schedules its work.
                    playbackController.PlayNow(Snapshot.Snapshot);
                }, d =>
                {
                    var datum = d ?? Datum;
                    return playbackController.CanPlay(datum);
                });
            }

            // Both branches run on the watchable thread through the dispose handler, so nothing
            // starts after disposal. CanExecute ignores the datum and needs only a current
            // snapshot.
            if (EndpointAction == EEndpointAction.List)
            {
                CommandPlay = new MvxCommand<IMediaDatum>(d =>
                {
                    log.With(nameof(EndpointViewModel<TVMParams>), nameof(CommandPlay))
                       .Write("[List] Command Play\nPlaybackController: {0}\nSnapshot: {1}",
                              playbackController != null,
                              Snapshot != null);

                    if (d != null)
                    {
                        watchableThread.ScheduleWhenNotDisposed(disposeHandler,
                            () => { playbackController.PlayNow(d); });
                        return;
                    }

                    watchableThread.ScheduleWhenNotDisposed(disposeHandler,
                        () => { playbackController.PlayNow(Snapshot.Snapshot); });
                }, d => Snapshot != null && Snapshot.Snapshot != null);
            }

            // The flag is recomputed only when RoomsAvailable changes, by testing whether the
            // store's current room is in that collection.
            selectedRoomWatcher = store.DistinctUntilChanged(state => state.House.RoomsAvailable)
                                       .Subscribe(state =>
                                       {
                                           selectedRoomAvailable = state.House.RoomsAvailable.Contains(state.House.CurrentRoom);
                                       });

            // Fires only when the preference value changes. A failure while reading it is logged
            // and the previous preference is kept.
            defaultPlayModeWatcher = store.DistinctUntilChanged(r => r.Settings.DefaultPlayModePreference)
                                          .Subscribe(state =>
                                          {
                                              try
                                              {
                                                  defaultPlayModePreference = state.Settings.DefaultPlayModePreference;
                                              }
                                              catch (Exception ex)
                                              {
                                                  log.With(nameof(EndpointViewModel<TVMParams>), nameof(defaultPlayModeWatcher))
                                                     .Write("Store subscription threw exception", ex);
                                              }
                                          });
        }

        public EEndpointViewModelState EndpointViewModelState
        {
            get
            {
                return viewModelState.CurrentState;
            }
        }

        public string ErrorMessageText
        {
            get
            {
                return viewModelState.StateMessage;
            }
        }

        /// <summary>
        /// Returns None when there is no controller or it cannot sort. This is the value
        /// TrackFavouritesStats reports for sorting.
        /// </summary>
        protected ContentSorting.EContentSortingOption CurrentContentSortOption
        {
            get
            {
                // With a null controller, the lifted ! yields null and ?? turns it into true, so
                // this branch also covers a missing controller. For example, a null controller
                // gives null, then true, then None.
                if (!dataController?.CanPerformContentSorting ?? true)
                {
                    return ContentSorting.EContentSortingOption.None;
                }

                return dataController.SortingDataController.CurrentSortOption;
            }
        }

        /// <summary>
        /// Callback from the state component. It notifies bindings and ObservableState and
        /// refreshes CommandPlay's CanExecute before updating the problem-solutions view model with
        /// the new message.
        /// </summary>
        protected internal virtual void DidMoveToState(EEndpointViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(() => EndpointViewModelState);
            RaisePropertyChanged(() => ErrorMessageText);

            ObservableState.OnNext(newState);

            CommandPlay?.RaiseCanExecuteChanged();

            // On a return to Loading, the base snapshot view-model state is reset as well.
            if (newState == EEndpointViewModelState.Loading)
            {
                ResetSnapshotViewModelState();
            }

            UpdateProblemsSolutionsViewModel(statusMessage);
        }

        public bool HideHeader
        {
            get
            {
                return Parameters.HideHeader;
            }
        }

        public bool ShowSearchHeader
        {
            get
            {
                return false;
            }
        }

        public bool HasRetry
        {
            get
            {
                return this.hasRetry;
            }
            set
            {
                this.SetProperty(ref this.hasRetry, value);
            }
        }

        public string MediaEndpointId
        {
            get
            {
                return Parameters.MediaEndpointId;
            }
        }

        /// <summary>
        /// Unlike the other parameter-backed properties, this one tolerates null Parameters.
        /// Subclasses may override it.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return this.Parameters?.Title;
            }
        }

        public EEndpointAction EndpointAction
        {
            get
            {
                return Parameters.EndpointAction;
            }
        }

        public IProblemSolutionsViewModel ProblemSolutionsViewModel
        {
            get
            {
                return problemSolutionsViewModel;
            }
        }

        /// <summary>
        /// Delegates to the overridable GetSourceId, which also keys the actions snapshots that
        /// ShowActions registers.
        /// </summary>
        public override string SourceId
        {
            get
            {
                return GetSourceId();
            }
        }

        public bool ShowTrackArtwork
        {
            get
            {
                return Parameters.ShowTrackArtwork;
            }
        }

        public bool ShowTrackNumbers
        {
            get
            {
                return Parameters.ShowTrackNumbers;
            }
        }

        public bool HideArtworkIfEmpty
        {
            get
            {
                return Parameters.HideArtworkIfEmpty;
            }
        }

        public IMediaDatum Datum
        {
            get
            {
                return Parameters.Datum;
            }
        }

        /// <summary>
        /// Looked up by ID in this page's own tag manager. The same applies to MatchTag and
        /// AssociatedSearchTab.
        /// </summary>
        public ITag ListTag
        {
            get
            {
                return tagManager[Parameters.ListTagId];
            }
        }

        public ITag MatchTag
        {
            get
            {
                return tagManager[Parameters.MatchTagId];
            }
        }

        public ITag AssociatedSearchTab
        {
            get
            {
                return tagManager[Parameters.SearchTabId];
            }
        }

        /// <summary>
        /// Supports* reflects only whether the datum allows sorting. CanPerform* below also
        /// requires a controller that currently permits it.
        /// </summary>
        public bool SupportsContentSorting
        {
            get
            {
                return Datum?.IsSortable() ?? false;
            }
        }

        /// <summary>
        /// Used as the CanExecute of the sorting-options command, so it is false before
        /// OnInitialized and after Dispose.
        /// </summary>
        public bool CanPerformContentSorting
        {
            get
            {
                return SupportsContentSorting && dataController != null && dataController.CanPerformContentSorting;
            }
        }

        public bool CanPerformContentFiltering
        {
            get
            {
                return SupportsContentFiltering && dataController != null && dataController.CanPerformContentFiltering;
            }
        }

        public bool SupportsContentFiltering
        {
            get
            {
                return Datum?.IsFilterable() ?? false;
            }
        }

        /// <summary>
        /// True when a feature the controller offers is blocked by the item count. It is false when
        /// there is no controller.
        /// </summary>
        public bool ItemCountExceedsLimitForSortingAndFiltering
        {
            get
            {
                if( dataController == null )
                {
                    return false;
                }

                bool blockedSorting = dataController.CanPerformContentSorting && dataController.SortingDataController.ItemCountExceedsSortingLimit;
                bool blockedFiltering = dataController.CanPerformContentFiltering && dataController.FilteringDataController.ItemCountExceedsFilteringLimit;

                return blockedSorting || blockedFiltering;
            }
        }

        /// <summary>
        /// Each assignment restarts the debounce, and ApplyFiltering runs only after a full
        /// uncancelled delay, as a task continuation that may not be on the UI thread. For example,
        /// typing a, b and c 100 ms apart sends just "abc", 500 ms after the last key.
        /// </summary>
        public string FilterTerm
        {
            get
            {
                return this.filterTerm;
            }
            set
            {
                SetProperty(ref this.filterTerm, value);

                // Cancels any pending delay, so that delay's continuation is skipped through
                // NotOnCanceled.
                filterTermThrottleCTS.Reset();

                Task.Delay(kFilterThrottleDuration, filterTermThrottleCTS.Token)
                    .ContinueWith(_ => ApplyFiltering(), TaskContinuationOptions.NotOnCanceled);

                CommandShowSortingOptions?.RaiseCanExecuteChanged();
            }
        }

        protected string CurrentSearchText
        {
            get
            {
                // Read from the store at call time. It forms part of the Match cache ID.
                return this.store.GetState().Search.SearchText;
            }
        }

        // UI Convenience properties to ensure we're not spamming the data controller
        private void ClearFilterInstantaneously()
        {
            // Writes the field directly, so no change notification is raised and no new delay is
            // started. A delay that is still pending runs later and reapplies the now-empty term.
            filterTerm = string.Empty;

            ApplyFiltering();
        }

        public virtual bool FilterModeActive
        {
            get
            {
                return this.filterModeActive;
            }
            set
            {
                this.SetProperty(ref this.filterModeActive, value);
            }
        }

        /// <summary>
        /// False unless filtering is possible. UpdateViewModelState uses it so that a filter
        /// matching nothing shows Contents rather than Empty.
        /// </summary>
        public bool FilteredOutAllItems
        {
            get
            {
                if (!dataController?.CanPerformContentFiltering ?? true)
                {
                    return false;
                }

                return dataController.FilteringDataController.FilteredOutAllItems;
            }
        }

        public IMvxCommand CommandNavigateBack { get; private set; }

        public IMvxCommand CommandRetry { get; private set; }

        public IMvxCommand CommandPlay { get; private set; }

        public IMvxCommand CommandShufflePlay { get; private set; }

        public IMvxCommand<IMediaDatum> CommandBrowse { get; private set; }

        public IMvxCommand<IMediaDatum> CommandDiscover { get; private set; }

        public IMvxCommand<IMediaDatum> CommandShowActions { get; private set; }

        public IMvxCommand CommandShowSortingOptions { get; private set; }

        public IMvxCommand CommandShowArtworkView { get; private set; }

        public IMvxCommand CommandShowArtistView { get; private set; }

        public IMvxCommand CommandEngageFilterMode { get; private set; }

        public IMvxCommand CommandClearFilter { get; private set; }

        public IMvxCommand CommandShowFeatureDisabledMessage { get; private set; }

        /// <summary>
        /// Starts at Loading and receives every state passed to DidMoveToState.
        /// </summary>
        public BehaviorSubject<EEndpointViewModelState> ObservableState { get; private set; }

        public ISubject<IMediaMetadata> ObservableCurrentlyPlayingMetadata
        {
            get
            {
                return this.nowPlayingManager.WhenCurrentlyPlayingMetadataChanges;
            }
        }

        /// <summary>
        /// IDs listed in kStreamingServiceIds get a fixed logo from the helper. Any other endpoint
        /// shows the artwork last stored by UpdateMediaEndpoint.
        /// </summary>
        public string Hint
        {
            get
            {
                if (!Constants.kStreamingServiceIds.Contains(MediaEndpointId))
                {
                    return artwork;
                }

                return StreamingService.StreamingServiceHelpers.GetHintLogoForServiceId(MediaEndpointId);
            }

            private set
            {
                SetProperty(ref this.artwork, value);
            }
        }

        /// <summary>
        /// Each base snapshot-state change is also fed through UpdateViewModelState with its error
        /// message. Being sealed, this overload cannot be overridden, so subclasses can only hook
        /// the endpoint-state overload.
        /// </summary>
        protected internal sealed override void DidMoveToState(ESnapshotViewModelState newState,
                                                               string errorMessage = null)
        {
            base.DidMoveToState(newState, errorMessage);
            UpdateViewModelState(errorMessage);
        }

        /// <summary>
        /// Chooses the factory method by EndpointAction. Each branch passes the watcher for the
        /// controller to fill and HandleSnapshotError as the error callback, and an unknown action
        /// throws InvalidOperationException.
        /// </summary>
        private IDataController CreateDataController(IUpdateableSessionModel<IMediaDatum> snapshotWatcher)
        {
            switch (EndpointAction)
            {
                case EEndpointAction.Browse:
                {
                    return dataControllerFactory.GetOrCreateBrowse(MediaEndpointId, Datum, snapshotWatcher,
                                                                   HandleSnapshotError);
                }
                case EEndpointAction.List:
                {
                    return dataControllerFactory.GetOrCreateList(MediaEndpointId, ListTag, snapshotWatcher,
                                                                 HandleSnapshotError);
                }
                case EEndpointAction.Match:
                {
                    return dataControllerFactory.GetOrCreateMatch(MediaEndpointId, MatchTag, AssociatedSearchTab,
                                                                  snapshotWatcher, HandleSnapshotError);
                }
                default:
                {
                    throw new InvalidOperationException("No implementation provided for the given EEndpointAction type.");
                }
            }
        }

        /// <summary>
        /// A repeat report of the same present endpoint is ignored. Any other report replaces the
        /// stored endpoint, even when the endpoint is absent.
        /// </summary>
        private void UpdateMediaEndpoint(bool isPresent, IProxyMediaEndpoint endpoint)
        {
            if (isPresent && (this.endpoint == endpoint))
            {
                return;
            }

            // Stored before the problem-solutions update, which tells an unavailable endpoint from
            // an erroring one by whether this is null.
            this.endpoint = endpoint;
            UpdateProblemsSolutionsViewModel(viewModelState.StateMessage);

            if (isPresent)
            {
                // A service signed in on its own page has no cache entry yet when the page is made.
                UpdatePageTitle();
                Do.Assert(endpoint.Id == MediaEndpointId,
                          "EndpointViewModel has been given an endpoint that doesn't match the ID from the parameters...");
                Hint = endpoint.Artwork;
            }
        }

        // The title is the name of the endpoint's cache entry.
        private void UpdatePageTitle()
        {
            var endpointsCache = store.GetState().Browse.MediaEndpointCache;
            // A missing entry does not throw: TryGetValue leaves the state null, so the title
            // becomes empty.
            endpointsCache.TryGetValue(MediaEndpointId, out var mediaEndpointState);
            var name = mediaEndpointState?.Name ?? String.Empty;
            
            this.PageTitle = name;
        }

        /// <summary>
        ///     Gets the Source ID, should a dataset need to be cached.
        /// </summary>
        protected virtual string GetSourceId()
        {
            // Browse keys on the datum ID, or an empty string when there is no datum. List
            // combines the endpoint with the list tag, Match also includes the current search
            // text, and any other action gives an empty string.
            switch (EndpointAction)
            {
                case EEndpointAction.Browse:
                {
                    return Datum?.Id ?? string.Empty;
                }
                case EEndpointAction.List:
                {
                    return new CacheIdFactory(MediaEndpointId, ListTag).GetId();
                }
                case EEndpointAction.Match:
                {
                    return new CacheIdFactory(MediaEndpointId, MatchTag, CurrentSearchText).GetId();
                }
                default:
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// A null datum is logged and ignored. The rest runs only if the page has not been
        /// disposed.
        /// </summary>
        protected virtual void Browse(IMediaDatum datum)
        {
            if (datum == null)
            {
                log.With(nameof(EndpointViewModel<TVMParams>), nameof(Browse))
                   .Write("Attempting to 'Browse' with a NULL MediaDatum");
                return;
            }

            disposeHandler.WhenNotDisposed(() =>
            {
                // Items the playback controller marks as play-on-browse go through CommandPlay, so
                // they follow the same play-mode rules as a direct play. Everything else is
                // navigated into.
                if (playbackController.ShouldPlayOnBrowse(datum))
                {
                    CommandPlay.Execute(datum);
                    return;
                }

                var navigationDescription = NavigateMetadataInformation.BasicNavigation(MediaEndpointId, datum);
                NavigationService.NavigateInto(SourceHandler, navigationDescription);
            });
        }

        /// <summary>
        /// Radio stations and mixes are played on their own, never from a position in the list.
        /// </summary>
        private bool SupportsPlayFromHere(IMediaDatum datum)
        {
            return !datum.IsRadioStation() && !datum.IsMix();
        }

        protected virtual void ShowInformation(IMediaDatum mediaDatum)
        {
            var navigationDescription = NavigateMetadataInformation.ShowInformation(MediaEndpointId, mediaDatum);
            NavigationService.StartMultiNavigation()
                             .NavigateRoot("More")
                             .NavigateRoot("Rooms")
                             .NavigateInto("Discovery", navigationDescription)
                             .Complete();
        }

        protected override bool CompareSnapshotItems(IMediaDatum x, IMediaDatum y)
        {
            return datumComparer.Equals(x, y);
        }

        /// <summary>
        /// Empty hook for subclasses. It is called on every UpdateViewModelState, not only on
        /// changes: false when the controller reports no endpoint, true otherwise.
        /// </summary>
        protected virtual void OnEndpointAvailabilityChanged(bool isAvailable)
        {
        }

        /// <summary>
        /// The message depends on whether the selected room is available, and it stays empty
        /// without a text provider. The snapshot is cleared first, then the problem is reported and
        /// the state is forced to Error.
        /// </summary>
        private void SetUnavailable()
        {
            string message = string.Empty;
            if (textProvider != null)
            {
                message = selectedRoomAvailable
                    ? textProvider.Text("Endpoint_Unavailable", "Music source unavailable")
                    : textProvider.Text("Endpoint_Unavailable_No_Room",
                                        "Selected room must be available to enable search");
            }

            // Goes through this class's UpdateSnapshot override, which refreshes the sorting and
            // filtering bindings.
            UpdateSnapshot(null, null);

            problemSolutionsViewModel?.OnProblemEncountered(EProblemType.EndpointUnavailable, message);
            viewModelState?.MoveToState(EEndpointViewModelState.Error, message, true);
        }

        /// <summary>
        /// With a datum, either the one given or the page's own, an actions snapshot is registered
        /// under SourceId and the actions page opens. With neither but a list tag, the snapshot is
        /// built on the watchable thread. Otherwise the call is only logged.
        /// </summary>
        private void ShowActions(IMediaDatum datumFromCommand)
        {
            var datum = datumFromCommand ?? Datum;
            if (datum != null)
            {
                //If datum is a playlistItem
                //If in Search and over these don't use Snapshot
                var actionsSnapshot = FilterModeActive ?
                                          new DatumActionsSnapshot(Snapshot.Snapshot) :
                                          DatumActionsSnapshot.FromDatum(datum);
                Mvx.IoCProvider.Resolve<IActionsSnapshotManager>().Register(SourceId, actionsSnapshot);
                // The navigation datum is this view's Datum, the parent of the tapped item, when the
                // command was given a datum; it is null when the call fell back to the view's own Datum.
                var value = datumFromCommand == null ? null : Datum;

                // The analytics content type joins the datum's type names with "/", so types A and
                // B give "A/B". A datum with no types is reported as audio.track.
                string contentType = datum.Type.Any()
                                         ? string.Join("/", datum.Type.Select(x => x.FullName))
                                         : "audio.track";
                var analyticsMetadata = new Dictionary<string, string> { { "ContentType", contentType } };
                store.Dispatch(new TrackEvent("Actions", analyticsMetadata));

                var navigationDescription = NavigateMetadataInformation.ShowActions(SourceId, MediaEndpointId, value);

                NavigationService.StartMultiNavigation()
                                 .NavigateRoot("More")
                                 .NavigateRoot("Rooms")
                                 .NavigateInto(SourceHandler, navigationDescription)
                                 .Complete();
            }
            else if (this.ListTag != null)
            {
                watchableThread.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    // Read again on the watchable thread because the snapshot may have been
                    // cleared between the tap and this run.
                    var aSnapshot = GetCurrentSnapshot();

                    if (aSnapshot == null)
                    {
                        Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(EndpointViewModel<TVMParams>), nameof(ShowActions))
                           .Write("Actions invoked on a snapshot, but by the time the WT got round to processing it" +
                                  " the snapshot was null. Navigation has been ignored...");
                        return;
                    }

                    var actionsSnapshot = new DatumActionsSnapshot(aSnapshot);
                    Mvx.IoCProvider.Resolve<IActionsSnapshotManager>().Register(SourceId, actionsSnapshot);
                    IMediaDatum actionDatum = null;
                    // Only the subtype is needed to look up a root-pins helper.
                    EMediaEndpointSubType endpointType = this.GetEndpointTypes().Item2;

                    if (RootPinsManager.EndpointSupportsRootPins(endpointType))
                    {
                        IRootPinsHelper helper = RootPinsManager.GetRootPinsHelper(endpointType);
                        // Only a pinnable section tag gets a built datum. In every other case the
                        // actions page is opened with a null datum.
                        if (helper.IsSectionTagPinnable(this.ListTag.Id))
                        {
                            actionDatum = helper.BuildPinnableRootSectionDatum(this.ListTag.Id, this.Title, this.endpoint.Udn, this.MediaEndpointId);
                        }
                    }

                    var analyticsMetadata = new Dictionary<string, string> { { "ContentType", this.ListTag.FullName } };
                    store.Dispatch(new TrackEvent("Actions", analyticsMetadata));

                    var navigationDescription = NavigateMetadataInformation.ShowActions(this.SourceId, MediaEndpointId, actionDatum);
                    this.NavigationService.StartMultiNavigation()
                        .NavigateRoot("More")
                        .NavigateRoot("Rooms")
                        .NavigateInto(this.SourceHandler, navigationDescription)
                        .Complete();
                });
            }
            else
            {
                Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(EndpointViewModel<TVMParams>), nameof(ShowActions))
                   .Write("ShowActions() has been ignored as endpoint ViewModel doesn't know how to handle it...");
            }
        }

        /// <summary>
        /// Overridable. By default it unwraps the watcher's latest value through two Value layers,
        /// and the result may be null.
        /// </summary>
        protected virtual IWatchableSnapshot<IMediaDatum> GetCurrentSnapshot()
        {
            return this.snapshotWatcher.Snapshot.Value.Value;
        }

        private void ShowSortingOptions()
        {
            // Scheduled through the dispose handler, so no navigation happens after disposal.
            watchableThread.ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                IEnumerable<string> sortOptions;
                // The sort option tag IDs are joined with commas for the navigation description,
                // so IDs 3 and 7 give "3,7". Without a sorting-capable controller the list is
                // empty.
                sortOptions = !dataController?.CanPerformContentSorting ?? true
                    ? Array.Empty<string>()
                    : dataController.SortingDataController.AvailableSortingOptions.Select(tag => tag.Id.ToString());

                var navigationDescription = NavigateMetadataInformation.ShowSortingOptions(string.Join(",", sortOptions), MediaEndpointId, Datum);

                NavigationService.StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateRoot("Rooms")
                    .NavigateInto(SourceHandler, navigationDescription)
                    .Complete();
            });
        }

        /// <summary>
        /// Does nothing without a filtering-capable controller, so a term set earlier is not
        /// queued. FilterTerm is read at run time, so a delayed call sends the latest term.
        /// </summary>
        private void ApplyFiltering()
        {
            bool controllerExists = dataController != null;
            bool canPerformFiltering = canPerformFiltering = controllerExists
                         && dataController.CanPerformContentFiltering;

            if (!controllerExists || !canPerformFiltering)
            {
                return;
            }

            this.dataController.FilteringDataController.SetNewFilterTerm(this.FilterTerm);
        }

        /// <summary>
        /// A new snapshot can change whether sorting and filtering are possible and whether every
        /// item is filtered out. The matching bindings and commands are refreshed after the base
        /// stores the snapshot.
        /// </summary>
        protected override void UpdateSnapshot(IVirtualSnapshot<IMediaDatum> newSnapshot, IEnumerable<uint> alphamap)
        {
            base.UpdateSnapshot(newSnapshot, alphamap);

            RaisePropertyChanged(()=> CanPerformContentFiltering);
            RaisePropertyChanged(()=> CanPerformContentSorting);
            RaisePropertyChanged(()=> FilterModeActive);
            RaisePropertyChanged(()=> FilteredOutAllItems);

            CommandShowSortingOptions.RaiseCanExecuteChanged();
            CommandEngageFilterMode.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The controller state takes precedence over the snapshot state: NoEndpoint gives the
        /// unavailable error, Loading gives Loading, and Error gives Error with no message. Only in
        /// the remaining case is the snapshot state used.
        /// </summary>
        private void UpdateViewModelState(string errorMessage)
        {
            if (currentControllerState == EDataControllerState.NoEndpoint)
            {
                OnEndpointAvailabilityChanged(false);
                SetUnavailable();
                return;
            }

            OnEndpointAvailabilityChanged(true);

            if (currentControllerState == EDataControllerState.Loading)
            {
                viewModelState.MoveToState(EEndpointViewModelState.Loading, null, false);
            }
            else if (currentControllerState == EDataControllerState.Error)
            {
                viewModelState.MoveToState(EEndpointViewModelState.Error, null, false);
            }
            else
            {
                // Example: the controller is ready and the snapshot state is Empty, giving Empty.
                // If the filter hid every item, the next step turns it into Contents.
                EEndpointViewModelState newState = snapshotToEndpointViewModelStateMap[this.SnapshotViewModelState];

                // Applies to any mapped state, so Error or Loading from the snapshot also become
                // Contents while all items are filtered out.
                if (FilteredOutAllItems)
                {
                    newState = EEndpointViewModelState.Contents;
                }

                viewModelState.MoveToState(newState, errorMessage, false);
            }
        }

        /// <summary>
        /// In Error, a null endpoint means the endpoint is unavailable and no retry is offered,
        /// while a known endpoint means an endpoint error with a retry. Any other state clears the
        /// problem.
        /// </summary>
        private void UpdateProblemsSolutionsViewModel(string statusMessage)
        {
            if (problemSolutionsViewModel != null)
            {
                if (EndpointViewModelState == EEndpointViewModelState.Error)
                {
                    if (endpoint == null)
                    {
                        problemSolutionsViewModel.OnProblemEncountered(EProblemType.EndpointUnavailable, statusMessage);
                        HasRetry = false;
                    }
                    else
                    {
                        problemSolutionsViewModel.OnProblemEncountered(EProblemType.EndpointError, statusMessage);
                        HasRetry = true;
                    }
                }
                else
                {
                    problemSolutionsViewModel.OnProblemEncountered(EProblemType.None, null);
                }
            }
        }

        /// <summary>
        /// Fills the cached types from the store only while either one is Unknown and a cache entry
        /// exists. With no entry both stay Unknown and the store is checked again on the next call.
        /// </summary>
        protected (EMediaEndpointType, EMediaEndpointSubType) GetEndpointTypes()
        {
            if ((this.endpointType == EMediaEndpointType.Unknown || this.endpointSubtype == EMediaEndpointSubType.Unknown)
                && this.store.GetState().Browse.MediaEndpointCache.TryGetValue(MediaEndpointId, out var cachedEndpoint)) {
                this.endpointType = cachedEndpoint.Type;
                this.endpointSubtype = cachedEndpoint.SubType;
            }

            return (this.endpointType, this.endpointSubtype);
        }

        /// <summary>
        /// Acts only on non-empty favourites pages from the two recognised services whose datum is
        /// an album, track, artist or playlist container. The item count is reported as a range
        /// bucket.
        /// </summary>
        private void TrackFavouritesStats( IVirtualSnapshot<IMediaDatum> newSnapshot, bool sortingAndFilteringDisabled = false)
        {
            // Track stats
            if (newSnapshot?.Snapshot?.Total > 0)
            {
                if ((Datum?.IsTidalOrQobuz() ?? false)
                    && Datum.IsFavourites())
                {
                    string type = String.Empty;

                    // Example: 120 albums with buckets of 100 fail at i=100 and match at i=200,
                    // giving "100-200". Tracks use buckets of 250, so 120 tracks give "0-250".
                    int countRangeBucketSize = 100;
                    if( Datum.IsAlbumContainer() )
                    {
                        type = "Albums";
                    }
                    else if( Datum.IsTrackContainer() )
                    {
                        type = "Tracks";
                        countRangeBucketSize = 250;
                    }
                    else if( Datum.IsArtistContainer() )
                    {
                        type = "Artists";
                    }
                    else if( Datum.IsPlaylistContainerOrFolder())
                    {
                        type = "Playlists";
                    }
                    else
                    {
                        // alternative categories might also exist here; for now, stop here - we haven't been asked to track those types (yet)
                        return;
                    }

                    string countRange = String.Empty;

                    int upper = 40000;
                    // The loop stops before 40000, so large totals leave the range empty, for
                    // instance 39900 or more with buckets of 100.
                    for( int i = countRangeBucketSize; i < upper; i+=countRangeBucketSize)
                    {
                        if( newSnapshot.Snapshot.Total < i )
                        {
                            countRange = $"{i-countRangeBucketSize}-{i}";
                            break;
                        }
                    }

                    string service = String.Empty;

                    if (Datum.IsFromQobuz())
                    {
                        service = "Qobuz";
                    }
                    else if (Datum.IsFromTidal())
                    {
                        service = "TIDAL";
                    }
                    else
                    {
                        service = "Unrecognised";
                    }

                    // The disabled-feature path records a single event. Otherwise the favourites
                    // count and the sort option are both tracked, and the sort option is read when
                    // the scheduled work runs.
                    if( sortingAndFilteringDisabled )
                    {
                        this.watchableThread.Schedule(() =>
                        {
                            this.tracker.Value.Track($"{service} filtering/sorting Disabled", new Dictionary<string, string> { { type, countRange } });
                        });
                    }
                    else
                    {
                        watchableThread.Schedule(() =>
                        {
                            this.tracker.Value.Track($"{service} Favourites", new Dictionary<string, string> { { type, countRange } });
                            this.tracker.Value.Track($"{service} Content Sorting", new Dictionary<string, string> { { type, CurrentContentSortOption.ToString() } });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Each owned subscription and helper is disposed and its field nulled, so later callbacks
        /// that check these fields find nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through WhenNotDisposed means a second Dispose skips this step. Work
                // scheduled through ScheduleWhenNotDisposed is guarded by this handler.
                this.disposeHandler.WhenNotDisposed(() => { this.disposeHandler.Dispose(); });
                this.filterTermThrottleCTS.Dispose();

                this.playbackController?.Dispose();
                this.playbackController = null;
                this.selectedRoomWatcher?.Dispose();
                this.selectedRoomWatcher = null;
                this.endpointWatcher?.Dispose();
                this.endpointWatcher = null;
                this.defaultPlayModeWatcher?.Dispose();
                this.defaultPlayModeWatcher = null;
                this.problemSolutionsViewModel?.Dispose();
                this.problemSolutionsViewModel = null;
                this.dataControllerStateWatcher?.Dispose();
                this.dataControllerStateWatcher = null;

                // The watcher is detached from the possibly shared controller before it is
                // disposed, so the controller does not keep pushing snapshots into a disposed
                // watcher. It is disposed on the watchable thread, where it takes its snapshots, so
                // none is half taken when it goes.
                if (snapshotWatcher != null)
                {
                    dataController?.RemoveWatcher(snapshotWatcher);
                    watchableThread.Schedule(snapshotWatcher.Dispose);
                    snapshotWatcher = null;
                }

                // The controller itself is not disposed here, only dropped after the watcher is
                // detached from it.
                dataController = null;
            }

            base.Dispose(disposing);
        }
    }
}
