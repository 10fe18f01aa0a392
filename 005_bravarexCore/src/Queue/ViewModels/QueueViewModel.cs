/*
 * Backs the queue screen: it mirrors the queue manager's snapshots into a bindable list of queue
 * items, keeps a multi-item selection in which group headers stay in step with their tracks, and
 * turns user commands into store actions. Each new snapshot cancels any read in progress and
 * starts a fresh reader. Each fragment it returns is passed to the watchable thread, then to the
 * main thread, diffed against the current list, and applied by UpdateCollection. A separate store
 * subscription supplies availability, edit mode, shuffle and repeat, and both paths end in
 * SetNewViewModelState to choose the page state. Leaving edit mode clears the selection and
 * re-enables follow mode after a delay that can be cancelled.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Core.Common.Support;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Navigation;
using bravarex.Core.Queue.Store;
using bravarex.Core.Settings;
using bravarex.Core.Settings.TorneLio.Store;
using bravarex.Core.Support;
using bravarex.Core.Support.Analytics;
using bravarex.Core.ValueConverters;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using StreamingService;
using Range = Core.Common.Support.Range;

namespace bravarex.Core.Queue.ViewModels
{
    /// <summary>
    /// Serves both the queue contract and the selection contract over IQueueItem. Selection is held
    /// as a set of item references, so when an item is replaced by a new object it must be swapped
    /// in the set to stay selected.
    /// </summary>
    public class QueueViewModel : BravarexViewModelBase<DefaultViewModelParams>, IQueueViewModel, ISelectionViewModel<IQueueItem>
    {
        private readonly ITagManager tagManager;
        /// <summary>
        /// The list the view binds to. It is changed only in UpdateCollection and Reorder.
        /// </summary>
        private readonly ObservableItemCollection<IQueueItem> queueItems;
        /// <summary>
        /// Starts at noCurrentlyPlayingItem and then receives the index of the first item flagged
        /// Selected in each read fragment. It gets -1 when no item is flagged or when the queue is
        /// empty.
        /// </summary>
        private readonly BehaviorSubject<int> observableCurrentlyPlayingItemIndex;
        /// <summary>
        /// A plain subject rather than a behavior subject, so a new subscriber gets no value until
        /// the next UpdateCollection pushes the count.
        /// </summary>
        private readonly Subject<int> observableItemCount;
        private readonly IQueueManager queueManager;
        private readonly IViewModelStateComponent<EQueueViewModelState> viewModelState;
        private IDisposable? queueWatcher;
        /// <summary>
        /// Reader for the latest snapshot. The snapshot callback disposes and replaces it on every
        /// snapshot, so at most one reader is held at a time.
        /// </summary>
        private CyreTro.Os.App.ISnapshotReader<IQueueItem>? reader;
        /// <summary>
        /// Token source for the reads of the current snapshot. Cancelling it makes fragment
        /// callbacks that are still queued from an older snapshot return before they touch
        /// queueItems.
        /// </summary>
        private CancellationTokenSource? readerTokenSource;
        private bool repeat;
        private bool shuffle;
        private string? queueInfoText;
        private ISnapshotWatcher<IQueueItem>? snapshotWatcher;
        private readonly IWatchableThread watchableThread;
        private IDisposable? watcher;
        /// <summary>
        /// Cancels a pending delayed follow-mode activation. CancelCurrentFollowModeActivation
        /// replaces it with a fresh source every time it cancels it, so the field always holds a
        /// usable source.
        /// </summary>
        private CancellationTokenSource followModeActivationTokenSource;
        /// <summary>
        /// Non-null while a delayed activation has been started. ActivateFollowMode checks it to
        /// cancel the earlier request before starting a new one.
        /// </summary>
        private Task? followModeActivationTask;
        /// <summary>
        /// Selected items by reference, headers included. After every collection change,
        /// UpdateGroupSelection keeps a header selected only when all the items in its group range
        /// are selected.
        /// </summary>
        private readonly HashSet<IQueueItem> selectedItems;
        private readonly IMediaEndpointFavouritesManager? favouritesManager;
        /// <summary>
        /// Rebuilt by UpdateFavouritesAction: the selected presets that can be favourited and are
        /// not yet favourited. CommandFavourite dispatches this set.
        /// </summary>
        private HashSet<IMediaPreset> favouritableSelectedPresets;
        /// <summary>
        /// Rebuilt by UpdateFavouritesAction: the selected favouritable presets that are already
        /// favourited. CommandUnFavourite dispatches this set.
        /// </summary>
        private HashSet<IMediaPreset> unfavouritableSelectedPresets;
        /// <summary>
        /// Gates the snapshot and collection callbacks so they do nothing once the view model has
        /// been disposed.
        /// </summary>
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Sentinel for the playing-item index. It matches what List.FindIndex returns when nothing
        /// matches.
        /// </summary>
        private const int noCurrentlyPlayingItem = -1;
        private bool available = false;
        private bool isSearchingForRooms;
        private bool currentRoomAvailable;
        private bool editMode = false;
        private bool followMode = true;
        /// <summary>
        /// Maps each header to the index range its group covers in queueItems. IndexGroups replaces
        /// it whenever UpdateCollection changes the list.
        /// </summary>
        private Dictionary<IQueueItemHeader, Range> GroupLookup { get; set; } = new();

        /// <summary>
        /// Cancels, disposes and clears the current read token so that pending fragment callbacks
        /// see a cancelled token. It does nothing when no read has been started.
        /// </summary>
        private void CancelCurrentRead()
        {
            if (readerTokenSource != null)
            {
                readerTokenSource.Cancel();
                readerTokenSource.Dispose();
                readerTokenSource = null;
            }
        }

        /// <summary>
        /// Intentionally empty: all wiring happens in the constructor.
        /// </summary>
        public override void OnInitialized()
        {
        }

        #region Interface IBravarexViewModel

        public IMvxCommand CommandReportIssue { get; private set; }
        public IMvxCommand<IMediaPreset> CommandPlayPreset { get; private set; }
        public IMvxCommand<IQueueItem> CommandDeleteItem { get; }
        public IMvxCommand<IMediaPreset> CommandShowActions { get; }
        public IMvxCommand CommandToggleRepeat { get; private set; }
        public IMvxCommand CommandToggleShuffle { get; private set; }
        public IMvxCommand CommandToggleFollowMode { get; private set; }

        #endregion Interface IBravarexViewModel

        #region Interface IQueueViewModel

        public ObservableCollection<IQueueItem> QueueItems => queueItems;

        public int QueueItemCount => queueItems.Count;

        public IObservable<int> ObservableItemCount => observableItemCount;

        public IObservable<int> ObservableCurrentlyPlayingItemIndex => observableCurrentlyPlayingItemIndex;

        /// <summary>
        /// The last value pushed to the behavior subject. It is -1 until a fragment reports an item
        /// flagged Selected.
        /// </summary>
        public int CurrentlyPlayingItemIndex => observableCurrentlyPlayingItemIndex.Value;

        /// <summary>
        /// Set only from store state. The toggle command dispatches the inverse value instead of
        /// setting it, and the property changes when the store subscription sees the new state.
        /// </summary>
        public bool Repeat
        {
            get => repeat;
            private set => SetProperty(ref repeat, value);
        }

        public bool Shuffle
        {
            get => shuffle;
            private set => SetProperty(ref shuffle, value);
        }

        #endregion Interface IQueueViewModel

        /// <summary>
        /// Copied from state.Queue.Available. It gates the CanExecute checks of delete, play,
        /// shuffle, repeat, reorder, favourite and add-to-playlist.
        /// </summary>
        public bool Available
        {
            get => available;
            private set => SetProperty(ref available, value);
        }

        /// <summary>
        /// Null until UpdateQueueInfoText first runs; the null-forgiving getter passes that null
        /// through.
        /// </summary>
        public string QueueInfoText
        {
            get => queueInfoText!;
            private set => SetProperty(ref queueInfoText, value);
        }

        /// <summary>
        /// Resolves the queue manager and watchable thread from the IoC container, then subscribes
        /// to queue snapshots and to the store, then creates the commands. The state component
        /// starts in Waiting.
        /// </summary>
        public QueueViewModel() : base()
        {
            tagManager = new TagManager();

            queueManager = Mvx.IoCProvider!.Resolve<IQueueManager>();
            watchableThread = Mvx.IoCProvider!.Resolve<IWatchableThread>();

            // The state component calls DidMoveToState on each transition so bindings refresh
            // ViewModelState and ErrorMessageText.
            viewModelState = new ViewModelStateComponent<EQueueViewModelState>(EQueueViewModelState.Waiting, DidMoveToState);

            PageTitle = textProvider.Text("TabBar.Queue", "Queue");

            queueItems = new ObservableItemCollection<IQueueItem>();
            observableCurrentlyPlayingItemIndex = new BehaviorSubject<int>(noCurrentlyPlayingItem);
            observableItemCount = new Subject<int>();
            disposeHandler = new DisposeHandler();

            // Only a placeholder; each fragment replaces it with a detector built from the current
            // list and the new data.
            var detector = new CollectionChangeDetector<IQueueItem>();

            watcher = queueManager.Snapshot.CreateWatcher((snapshot) =>
            {
                disposeHandler.WhenNotDisposed(() =>
                {
                    // An error snapshot moves the page to Error and leaves the current list and
                    // reader untouched. SetNewViewModelState then never moves away from Error.
                    var error = snapshot is QueueErrorSnapshot;
                    if (error)
                    {
                        viewModelState.MoveToState(EQueueViewModelState.Error, textProvider.Text("General.Error", "Oops! Something went wrong."));
                        return;
                    }

                    // Cancel before replacing the reader, so fragments already queued for the old
                    // snapshot are dropped instead of being applied over the new one.
                    CancelCurrentRead();

                    reader?.Dispose();
                    reader = null;

                    readerTokenSource = new CancellationTokenSource();
                    var token = readerTokenSource.Token;

                    // Only a non-empty snapshot gets a reader. An empty one skips reading and
                    // diffs the current list against no items.
                    if (snapshot.Total > 0)
                    {
                        // A read failure is logged and moves the page to Error, the same as an
                        // error snapshot.
                        reader = snapshot.CreateReader(ex =>
                        {
                            log.With(nameof(QueueViewModel), "QueueManager Snapshot Read").Write("Failed to read contents from Queue snapshot", ex);
                            viewModelState.MoveToState(EQueueViewModelState.Error, textProvider.Text("General.Error", "Oops! Something went wrong."));
                        });

                        // Requests the whole range from 0 to Total in one read. Each fragment hops
                        // to the watchable thread and then to the main thread, and the token is
                        // checked at both hops because a newer snapshot may cancel it in between.
                        reader.Read(watchableThread, 0, reader.Total, token, (fragment) =>
                        {
                            watchableThread.ScheduleWhenNotDisposed(disposeHandler, new Action(() =>
                            {
                                if (token.IsCancellationRequested)
                                    return;

                                InvokeOnMainThread(new Action(() =>
                                {
                                    if (token.IsCancellationRequested)
                                        return;

                                    // Each fragment's data is treated as the complete new list and
                                    // diffed against a copy of the current items using
                                    // QueueItemComparer.
                                    detector = new CollectionChangeDetector<IQueueItem>(queueItems.ToList(), fragment?.Data, new QueueItemComparer());
                                    UpdateCollection(detector);

                                    // FindIndex yields -1 when no item is Selected, which equals
                                    // noCurrentlyPlayingItem.
                                    var indexOfPlayingItem = fragment.Data.ToList().FindIndex(item => item.Selected);

                                    observableCurrentlyPlayingItemIndex.OnNext(indexOfPlayingItem);
                                }));
                            }));
                        });
                    }
                    else
                    {
                        // Same two hops and token checks as the read path, so an empty snapshot
                        // cannot overwrite a newer non-empty one.
                        watchableThread.ScheduleWhenNotDisposed(disposeHandler, new Action(() =>
                        {
                            if (token.IsCancellationRequested)
                                return;

                            InvokeOnMainThread(new Action(() =>
                            {
                                if (token.IsCancellationRequested)
                                    return;

                                detector = new CollectionChangeDetector<IQueueItem>(queueItems.ToList(), null, new QueueItemComparer());
                                UpdateCollection(detector);
                                observableCurrentlyPlayingItemIndex.OnNext(noCurrentlyPlayingItem);
                            }));
                        }));
                    }
                });
            });

            // Reacts only when the queue state, current room, NCSI, room-search flag or room list
            // changes. The anonymous-type key compares these members by value.
            queueWatcher = store
                .DistinctUntilChanged(state => new { state.Queue, state.House.CurrentRoom, state.NCSI, state.House.IsSearchingForRooms, state.House.RoomsAvailable })
                .Subscribe((state) =>
                {
                    try
                    {
                        Available = state.Queue.Available;
                        // The current room counts as available only when it has a non-empty name
                        // that appears in RoomsAvailable.
                        currentRoomAvailable = !string.IsNullOrEmpty(state.House.CurrentRoom) && state.House.RoomsAvailable.Contains(state.House.CurrentRoom);
                        isSearchingForRooms = state.House.IsSearchingForRooms;
                        // The EditMode setter has side effects on a real change: it clears the
                        // selection and may start a follow-mode activation.
                        EditMode = state.Queue.EditMode;
                        Shuffle = state.Queue.Shuffle;
                        Repeat = state.Queue.Repeat;

                        SetNewViewModelState();
                    }
                    catch (Exception ex)
                    {
                        // The exception is caught inside the handler and logged, so the
                        // subscription stays alive for later states.
                        log.Write(string.Format("Subscribe error {0}", ex.Message));
                    }
                });

            followModeActivationTokenSource = new CancellationTokenSource();

            {
                // The command only dispatches. EditMode itself changes when the store subscription
                // sees the new state.
                CommandSetEditMode = new MvxCommand<bool>((editMode) => Dispatch(new QueueSetEditMode(editMode)));
                CommandReportIssue = new MvxCommand(ReportIssue);
                CommandDeleteItem = new MvxCommand<IQueueItem>(DeleteQueueItem, CanDeleteQueueItem);
                CommandPlayPreset = new MvxCommand<IMediaPreset>(PlayPreset, CanPlayPreset);
                // Both toggles dispatch the inverse of the current store value and are enabled
                // only while the queue is Available.
                CommandToggleShuffle = new MvxCommand(() => Dispatch(new QueueSetShuffle(!Shuffle)), () => Available);
                CommandToggleRepeat = new MvxCommand(() => Dispatch(new QueueSetRepeat(!Repeat)), () => Available);
                CommandShowActions = new MvxCommand<IMediaPreset>(ShowActions, (b) => b is not null);
                CommandReorder = new MvxCommand<Helpers.ReorderMap>(Reorder, CanReorder);

                selectedItems = new HashSet<IQueueItem>();
                CommandDeselectQueueItem = new MvxCommand<IQueueItem>(DeselectQueueItem, CanDeselectQueueItem);
                CommandDeselectAllQueueItems = new MvxCommand(DeselectAllQueueItems, CanDeselectAllQueueItems);
                CommandSelectQueueItem = new MvxCommand<IQueueItem>(SelectQueueItem, CanSelectQueueItem);
                CommandSelectAllQueueItems = new MvxCommand(SelectAllQueueItems, CanSelectAllQueueItems);
                CommandDelete = new MvxCommand(DeleteSelection, CanDeleteSelection);

                // Subscribing to EventFavouritesChanged recomputes the favourite flags when
                // favourites change elsewhere, not only when the selection changes.
                favouritesManager = Mvx.IoCProvider?.Resolve<IMediaEndpointFavouritesManager>();
                favouritesManager.EventFavouritesChanged += WhenFavouritesChange;

                favouritableSelectedPresets = new HashSet<IMediaPreset>();
                unfavouritableSelectedPresets = new HashSet<IMediaPreset>();

                // The favourite commands send the sets that UpdateFavouritesAction last built.
                CommandFavourite = new MvxCommand(() => Dispatch(new MediaEndpointFavourite(favouritableSelectedPresets)), () => Available && CanFavourite);
                CommandUnFavourite = new MvxCommand(() => Dispatch(new MediaEndpointUnfavourite(unfavouritableSelectedPresets)), () => Available && CanUnFavourite);
            }

            CommandAddToKloudPlaylists = new MvxCommand(AddToKloudPlaylists, CanAddToKloudPlaylists);

            // These are created without a CanExecute check, unlike CommandSelectQueueItem and
            // CommandDeselectQueueItem, which require edit mode.
            CommandMultipleSelect = new MvxCommand<IQueueItem>(SelectQueueItem);
            CommandMultipleDeselect = new MvxCommand<IQueueItem>(DeselectQueueItem);
            CommandClearSelection = new MvxCommand(ClearSelected);
        }

        /// <summary>
        /// Applies a diff to queueItems in a fixed order: subtractions, then insertions, moves and
        /// replacements. Subtractions run in reverse of the detector's order. When that order is
        /// ascending, later ranges go first so earlier starts don't shift. Example: removing [2,3)
        /// first would move a later [5,7) to [4,6).
        /// </summary>
        private void UpdateCollection(CollectionChangeDetector<IQueueItem> detector)
        {
            disposeHandler.WhenNotDisposed(new Action(() =>
            {
                var collectionWasModified = false;
                var selectionWasModified = false;

                foreach (var d in detector.Subtractions.Reverse())
                {
                    // Removed items leave the selection before the list shrinks. A drop in the
                    // selection count marks the selection as modified.
                    var selectionCountBeforeItemsRemoved = selectedItems.Count;
                    var intersection = queueItems.ElementsInRange(d.At);
                    selectedItems.ExceptWith(intersection);
                    var selectionCountAfterItemsRemoved = selectedItems.Count;
                    queueItems.RemoveRange(d.At.Start, (int)d.At.Length);
                    if (selectionCountAfterItemsRemoved != selectionCountBeforeItemsRemoved)
                    {
                        selectionWasModified = true;
                    }
                    collectionWasModified = true;
                }

                foreach (var insertion in detector.Insertions)
                {
                    // Insertions go in at the start of their target range.
                    queueItems.InsertRange(insertion.To!.Value.Start, insertion.Modified);
                    collectionWasModified = true;
                }

                // A move is applied only when the detector gives a target range.
                foreach (var reordered in detector.Reordering)
                {
                    if (reordered.To.HasValue)
                    {
                        queueItems.MoveRange(reordered.At.Start, reordered.To.Value.Start, reordered.To.Value.Length);
                        collectionWasModified = true;
                    }
                }

                // A replacement brings in new objects, so each selected outgoing item is swapped
                // for the incoming item at the same position. Zip stops at the shorter list, so
                // any extra incoming items start unselected.
                foreach (var replaceCollection in detector.Replacements)
                {
                    if (replaceCollection.To != null)
                    {
                        var range = (Range)replaceCollection.To;

                        var existingItems = queueItems.ElementsInRange(range).ToList();
                        var newItems = replaceCollection.Modified.ToList();

                        var modifiedItems = existingItems.Zip(newItems, (oI, iI) => new { outgoing = oI, incoming = iI }).Where(i => selectedItems.Contains(i.outgoing));

                        selectionWasModified = selectionWasModified || modifiedItems.Any();

                        foreach (var item in modifiedItems)
                        {
                            selectedItems.Remove(item.outgoing);
                            selectedItems.Add(item.incoming);
                        }

                        queueItems.ReplaceRange(range.Start, replaceCollection.Modified);

                        collectionWasModified = true;
                    }
                }

                // Group ranges depend on positions, so they are rebuilt before header selection is
                // reconciled against the new layout.
                if (collectionWasModified)
                {
                    IndexGroups();
                    selectionWasModified = UpdateGroupSelection() || selectionWasModified;
                }
                if (selectionWasModified)
                {
                    OnSelectionChanged();
                }

                // Publishes the new count to bindings and to ObservableItemCount, and recomputes
                // the page state, which depends on whether the count is zero.
                RaisePropertyChanged(nameof(QueueItemCount));

                SetNewViewModelState();

                observableItemCount.OnNext(QueueItemCount);
            }));

            // Runs after the guarded block on every call.
            UpdateQueueInfoText();
        }

        /// <summary>
        /// Error is sticky: once reached, nothing here moves away from it. After the edit-mode step
        /// the room checks always move again: no available room gives Waiting, an unavailable queue
        /// gives Unavailable, and otherwise Empty for zero items or Contents.
        /// </summary>
        private void SetNewViewModelState()
        {
            if (viewModelState.CurrentState == EQueueViewModelState.Error)
            {
                return;
            }

            if (EditMode)
            {
                viewModelState.MoveToState(EQueueViewModelState.EditMode);
            }

            if (currentRoomAvailable)
            {
                if (Available)
                {
                    var pageState = EQueueViewModelState.Contents;
                    // QueueItemCount includes headers, so a list that holds only headers still
                    // counts as Contents.
                    if (QueueItemCount == 0)
                    {
                        pageState = EQueueViewModelState.Empty;
                    }
                    viewModelState.MoveToState(pageState);
                }
                else
                {
                    viewModelState.MoveToState(EQueueViewModelState.Unavailable);
                }
            }
            else
            {
                viewModelState.MoveToState(EQueueViewModelState.Waiting);
            }
        }

        /// <summary>
        /// Builds the summary line: the number of non-header items, a lowercased track label, and a
        /// total duration. The duration appears only when at least 75% of those items have a
        /// parsable duration, with ~ when any are missing. Example: 4 items with 60, 120 and 180
        /// seconds and one missing is 75%, so ~ and 360 seconds are shown. At 2 of 4 (50%) no
        /// duration is shown.
        /// </summary>
        private void UpdateQueueInfoText()
        {
            uint durationInSeconds = 0;
            uint nonHeaderQueueItemsCount = 0;
            uint validDurationCount = 0;

            foreach (var item in queueItems)
            {
                if (item is not IQueueItemHeader)
                {
                    nonHeaderQueueItemsCount++;

                    // A missing, non-numeric or negative duration fails to parse and is left out
                    // of both the total and the valid count.
                    if (uint.TryParse(item[tagManager.Audio.Duration]?.Value, out var durationInterimSeconds))
                    {
                        validDurationCount++;
                        durationInSeconds += durationInterimSeconds;
                    }
                }
            }

            var queueInfo = new StringBuilder(256);

            queueInfo.Append(nonHeaderQueueItemsCount);

            queueInfo.Append(' ');

            // The plural label is used only for counts above one, so zero and one both take the
            // singular label.
            var queueItemsLabel = nonHeaderQueueItemsCount > 1 ? tagManager.Audio.Tracks : tagManager.Audio.Track;

            queueInfo.Append(TagNameValueConverter.Convert(queueItemsLabel!, textProvider).ToLowerInvariant());

            // An empty queue gives 0%, which keeps the duration part out.
            var percentageValidDurations = nonHeaderQueueItemsCount == 0 ? 0 : (float)validDurationCount / nonHeaderQueueItemsCount * 100;
            var hasPartialDurationData = percentageValidDurations >= 75;

            if (hasPartialDurationData)
            {
                queueInfo.Append(" • ");

                if (!hasPartialDurationData || validDurationCount != nonHeaderQueueItemsCount)
                {
                    queueInfo.Append('~');
                }

                queueInfo.Append(TimeInMinutesAndSecondsValueConverter.Convert(durationInSeconds));
            }

            QueueInfoText = queueInfo.ToString();
        }

        /// <summary>
        /// Unlike play, single-item delete is allowed in edit mode.
        /// </summary>
        private bool CanDeleteQueueItem(IQueueItem item)
        {
            return item is not null && Available;
        }

        /// <summary>
        /// Play is blocked in edit mode. The EditMode setter raises PropertyChanged for
        /// CommandPlayPreset so bindings re-query this check.
        /// </summary>
        private bool CanPlayPreset(IMediaPreset preset)
        {
            return preset is not null && Available && !EditMode;
        }

        /// <summary>
        /// Only dispatches the deletion and does not touch queueItems.
        /// </summary>
        private void DeleteQueueItem(IQueueItem item)
        {
            if (item is not null)
            {
                Dispatch(new QueueDeletePreset(item));
            }
        }

        private void PlayPreset(IMediaPreset preset)
        {
            if (preset is not null && !EditMode)
            {
                Dispatch(new QueuePlayPreset(preset));
            }
        }

        /// <summary>
        /// Turns follow mode off, which also cancels any pending activation. It then records an
        /// analytics event and registers the preset's actions under "Queue" before navigating. The
        /// navigation goes to the More and Rooms roots and then into the source handler with the
        /// actions parameters.
        /// </summary>
        private void ShowActions(IMediaPreset preset)
        {
            FollowMode = false;

            var actionEventParameters = new Dictionary<string, string>();
            actionEventParameters["ContentType"] = "Queue";
            Dispatch(new TrackEvent("Actions", actionEventParameters));

            var providedActions = PresetActionsSnapshot.FromPreset(preset);
            Mvx.IoCProvider!.Resolve<IActionsSnapshotManager>().Register("Queue", providedActions);

            var actionParameters = NavigateMetadataInformation.ShowActions("Queue", "preset.Queue");
            NavigationService
                .StartMultiNavigation()
                .NavigateRoot("More")
                .NavigateRoot("Rooms")
                .NavigateInto(SourceHandler, actionParameters)
                .Complete();
        }

        /// <summary>
        /// The message prefix is dispatched before navigating, so the problem-solution screen can
        /// pick it up.
        /// </summary>
        private void ReportIssue()
        {
            store.Dispatch(new TorneLioSetMessagePrefix("[Queue~ServiceError]"));
            SettingsNavigationHandler.NavigateToTorneLioProblemSolution(NavigationService);
        }

        #region ISelectionViewModel

        public IMvxCommand<IQueueItem> CommandMultipleSelect
        {
            get;
            set;
        }
        public IMvxCommand<IQueueItem> CommandMultipleDeselect
        {
            get;
            set;
        }
        public IMvxCommand CommandClearSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Counts only non-header selected items.
        /// </summary>
        public int NumberOfItemsSelected => SelectedCount;

        public IMvxCommand<Helpers.ReorderMap> CommandReorder { get; }

        /// <summary>
        /// Compares against a count that includes headers, so every header must be selected too. An
        /// empty queue is never all selected.
        /// </summary>
        public bool AllSelected => selectedItems.Count == queueItems.Count && queueItems.Count > 0;

        public IMvxCommand CommandDeselectAllQueueItems { get; }

        public IMvxCommand<IQueueItem> CommandDeselectQueueItem { get; }

        public IMvxCommand CommandSelectAllQueueItems { get; }

        public IMvxCommand<IQueueItem> CommandSelectQueueItem { get; }

        /// <summary>
        /// Filters on the QueueItemHeader class, not the IQueueItemHeader interface that
        /// SelectedPresets uses.
        /// </summary>
        public int SelectedCount => selectedItems.Where(i => i is not QueueItemHeader).Count();

        /// <summary>
        /// Returns the selected items in list order as a new list, so callers can change the
        /// selection while iterating over it.
        /// </summary>
        public IEnumerable<IQueueItem> SelectedItems => QueueItems.Where(i => selectedItems.Contains(i)).ToList();

        public IMvxCommand CommandDelete { get; private set; }
        public IMvxCommand CommandFavourite { get; private set; }
        public IMvxCommand CommandUnFavourite { get; private set; }

        public bool FavouriteActionEnabled => CanFavourite;
        public bool ShowUnFavouriteAction => CanUnFavourite;

        public IMvxCommand CommandAddToKloudPlaylists { get; private set; }

        public bool IsItemSelected(IQueueItem item)
        {
            return selectedItems.Contains(item);
        }

        #endregion ISelectionViewModel

        #region Reorder

        /// <summary>
        /// Requires Available, a non-empty list, and every source range inside [0, count). A second
        /// pass checks each source's Minimum against [0, count], which allows the slot one past the
        /// end.
        /// </summary>
        private bool CanReorder(Helpers.ReorderMap reorder)
        {
            if (!Available)
            {
                return false;
            }

            var count = QueueItems.Count;
            if (count == 0)
            {
                return false;
            }

            var kosherSourceIndices = new Range(0, (uint)count);
            if (reorder.Targets.SelectMany(t => reorder.Sources(t)).Any(r => !kosherSourceIndices.Contains(r)))
            {
                return false;
            }

            var kosherTargetsIndices = new Range(0, (uint)(count + 1));
            if (reorder.Targets.SelectMany(t => reorder.Sources(t)).Any(r => !kosherTargetsIndices.Contains(r.Minimum)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each target, finds the anchor item that the moved block should follow, dispatches
        /// the move relative to that anchor, and then applies the same move to queueItems directly.
        /// </summary>
        private void Reorder(Helpers.ReorderMap reorder)
        {
            foreach (var t in reorder.Targets)
            {
                var sources = reorder.Sources(t).ToList();

                if (sources.Count == 0)
                {
                    continue;
                }

                var sourceItems = sources.SelectMany(r => queueItems.ElementsInRange(r)).ToList();
                var sourceItemIdIdentifiers = sourceItems.Select(i => i.CreateIdentifier().Id);

                var firstItemInFirstRange = sources.First().Start;
                var preTarget = t.Start;

                // Append
                if (firstItemInFirstRange > t.Start)
                {
                    // When moving upward, the anchor is the item just before the target slot.
                    // Example: a source at 5 and a target at 2 give pre-target 1.
                    preTarget--;
                }

                // We always have the pretarget item (I hope)
                // unless we're appending
                var preTargetItem = queueItems.ElementAtOrDefault(preTarget);

                // Headers are skipped backwards so the anchor is never a header. Walking below
                // index 0 makes ElementAtOrDefault return null.
                while (preTargetItem is not null && preTargetItem is QueueItemHeader)
                {
                    preTarget--;
                    preTargetItem = queueItems.ElementAtOrDefault(preTarget);
                }

                // Nothing is dispatched or moved when the anchor's identifier equals the first
                // moved item's identifier. A null anchor is still dispatched.
                if (preTargetItem is null || preTargetItem.CreateIdentifier().Id != sourceItemIdIdentifiers.First())
                {
                    Dispatch(new QueueMovePresets(preTargetItem, sourceItems));

                    // A source that sits before the target is removed ahead of it, so the insert
                    // index is reduced by its length. Example: one item at 1 moving to target 6
                    // gives index 5 and MoveRange(1, 5, 1).
                    var collectionIndex = t.Start;
                    foreach (var source in sources)
                    {
                        if (source.Start < t.Start)
                        {
                            collectionIndex -= (int)source.Length;
                        }

                        queueItems.MoveRange(source.Start, collectionIndex, source.Length);
                        collectionIndex += (int)source.Length;
                    }
                }
            }
        }

        #endregion Reorder

        #region Multi-Select

        /// <summary>
        /// Non-header selected presets, in set order rather than list order.
        /// </summary>
        private IEnumerable<IMediaPreset> SelectedPresets => selectedItems.Where(i => i is not IQueueItemHeader).OfType<IMediaPreset>();

        /// <summary>
        /// Every select and deselect check below requires edit mode, and the single-item ones also
        /// reject null.
        /// </summary>
        private bool CanDeselectAllQueueItems()
        {
            return EditMode;
        }

        private bool CanDeselectQueueItem(IQueueItem item)
        {
            return item is not null && EditMode;
        }

        private bool CanSelectAllQueueItems()
        {
            return EditMode && !AllSelected;
        }

        private bool CanSelectQueueItem(IQueueItem item)
        {
            return item is not null && EditMode;
        }

        /// <summary>
        /// Always notifies, even when the selection was already empty.
        /// </summary>
        private void ClearSelection()
        {
            selectedItems.Clear();
            OnSelectionChanged();
        }

        /// <summary>
        /// Deselecting a header removes every item in its group range, found from the header's
        /// index through its Offsets. Deselecting a grouped track also removes that track's header,
        /// because its group is no longer fully selected.
        /// </summary>
        private void DeselectQueueItem(IQueueItem item)
        {
            if (item is null)
            {
                return;
            }

            var selectedItemsBefore = selectedItems.Count;

            if (item is IQueueItemHeader headerItem)
            {
                var indexOfHeaderInQueueItems = QueueItems.IndexOf(item);
                var offset = headerItem.Offsets.Offset(indexOfHeaderInQueueItems);
                var relevantItems = QueueItems.ElementsInRange(offset);
                selectedItems.ExceptWith(relevantItems);
            }
            else if (item is IQueueItemGroupedTrack)
            {
                var indexOfTrackInQueueItems = QueueItems.IndexOf(item);
                var headerToDeselect = GetGroupHeaderForItemAt(indexOfTrackInQueueItems);
                // When the track lies in no indexed group the header is null, and removing null
                // from the set changes nothing.
                selectedItems.Remove(headerToDeselect as IQueueItem);
            }
            selectedItems.Remove(item);

            var selectedItemsAfter = selectedItems.Count;
            // Notifies only when the set actually shrank.
            if (selectedItemsBefore != selectedItemsAfter)
            {
                OnSelectionChanged();
            }
        }

        private void DeselectAllQueueItems()
        {
            selectedItems.Clear();
            OnSelectionChanged();
        }

        /// <summary>
        /// Adds headers as well as tracks, which is what AllSelected needs.
        /// </summary>
        private void SelectAllQueueItems()
        {
            selectedItems.UnionWith(QueueItems);
            OnSelectionChanged();
        }

        /// <summary>
        /// Selecting a header adds its whole group range. Selecting a grouped track re-checks
        /// whether the group is now fully selected and adds or removes the header to match.
        /// </summary>
        private void SelectQueueItem(IQueueItem item)
        {
            if (item is null)
            {
                return;
            }

            var selectedItemsBefore = selectedItems.Count;
            selectedItems.Add(item);
            if (item is IQueueItemHeader)
            {

                var headerItem = item as IQueueItemHeader;
                var indexOfHeaderInQueueItems = QueueItems.IndexOf(item);
                var offset = headerItem.Offsets.Offset(indexOfHeaderInQueueItems);
                var relevantItems = QueueItems.ElementsInRange(offset);
                selectedItems.UnionWith(relevantItems);
            }
            else if (item is IQueueItemGroupedTrack)
            {
                var indexOfTrackInQueueItems = QueueItems.IndexOf(item);
                var groupHeader = GetGroupHeaderForItemAt(indexOfTrackInQueueItems);
                if (ShouldSelectHeader(groupHeader))
                {
                    selectedItems.Add(groupHeader as IQueueItem);
                }
                else
                {
                    selectedItems.Remove(groupHeader as IQueueItem);
                }

            }

            var selectedItemsAfter = selectedItems.Count;
            if (selectedItemsBefore != selectedItemsAfter)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Refreshes every selection-derived binding, the add-to-playlist command and the favourite
        /// flags. Each path that changes selectedItems calls it.
        /// </summary>
        private void OnSelectionChanged()
        {
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(AllSelected));
            RaisePropertyChanged(nameof(CommandDelete));
            CommandAddToKloudPlaylists.RaiseCanExecuteChanged();
            UpdateFavouritesAction();
        }

        private bool CanDeleteSelection()
        {
            return Available && SelectedCount > 0;
        }

        /// <summary>
        /// Runs on the watchable thread. When everything is selected it deletes the whole queue and
        /// leaves edit mode; otherwise it deletes only the selected presets. The selection is
        /// cleared in both cases.
        /// </summary>
        private void DeleteSelection()
        {
            watchableThread.ScheduleWhenNotDisposed(disposeHandler, new Action(() =>
            {
                if (!AllSelected)
                {
                    var selectedPresets = new List<IMediaPreset>(SelectedPresets);
                    Dispatch(new QueueDeletePresets(selectedPresets));
                }
                else
                {
                    Dispatch(new QueueDeleteAll());
                    Dispatch(new QueueSetEditMode(false));
                }

                ClearSelection();
            }));
        }

        #endregion Multi-Select

        #region Edit mode

        public IMvxCommand<bool> CommandSetEditMode { get; }

        public bool EditMode
        {
            get => editMode;
            // Acts only on a real change. It clears the selection, and when edit mode ends it
            // starts a delayed follow-mode activation on a background task without awaiting it.
            private set
            {
                if (SetProperty(ref editMode, value))
                {
                    ClearSelection();
                    
                    if(!EditMode)
                    {
                        Task.Run(() => ActivateFollowMode(EFollowModeActivationDelay.AfterEditOrAction));
                    }
                    
                    RaisePropertyChanged(nameof(CommandPlayPreset));
                }
            }
        }
        
        /// <summary>
        /// Cancels and disposes the pending delay's source, then installs a fresh one so later
        /// activations have a usable token.
        /// </summary>
        public void CancelCurrentFollowModeActivation()
        {
            if (followModeActivationTokenSource != null)
            {
                followModeActivationTokenSource.Cancel();
                followModeActivationTokenSource.Dispose();
                followModeActivationTokenSource = new CancellationTokenSource();
            }

            followModeActivationTask = null;
        }
        
        /// <summary>
        /// This function encapsulates the necessary taking care of race conditions while activating follow mode and setting other conditions.
        /// </summary>
        public async Task ActivateFollowMode(EFollowModeActivationDelay delay = EFollowModeActivationDelay.None)
        {
            // Refuses while in edit mode and only logs. The EditMode setter calls this again once
            // edit mode ends.
            if (EditMode)
            {
                log.With(nameof(QueueViewModel), nameof(ActivateFollowMode))
                    .Write("Attempted to activate follow mode when Edit Mode is active");

                return;
            }

            // A pending delayed activation is cancelled first, so only the latest request can turn
            // follow mode on.
            if (followModeActivationTask is not null)
            {
                CancelCurrentFollowModeActivation();
            }

            // With no delay, follow mode is set straight away on the main thread.
            if (delay == EFollowModeActivationDelay.None)
            {
                await InvokeOnMainThreadAsync(() =>
                {
                    FollowMode = true;
                });
            }
            else
            {
                try
                {
                    // The delay in milliseconds is the enum's value. If the delay is cancelled,
                    // NotOnCanceled skips the continuation, so follow mode stays off. Awaiting
                    // then throws OperationCanceledException, which is caught below.
                    followModeActivationTask = Task.Run(() =>
                    {
                        var _log = log.With(nameof(QueueViewModel), nameof(ActivateFollowMode));

                        _log.Write($"Follow mode activation begun with delay of {TimeSpan.FromMilliseconds((int)delay).TotalSeconds} seconds");

                        return Task.Delay((int)delay, followModeActivationTokenSource.Token);
                    }).ContinueWith(t =>
                    {
                        InvokeOnMainThreadAsync(() =>
                        {
                            FollowMode = true;
                        });
                    }, TaskContinuationOptions.NotOnCanceled);

                    await followModeActivationTask;
                }
                catch (OperationCanceledException tce)
                {
                    log.With(nameof(QueueViewModel), nameof(ActivateFollowMode)).Write("Follow mode delayed activation cancelled", tce);
                }
            }
        }

        /// <summary>
        /// Setting false cancels any pending activation. Setting true in edit mode is only logged,
        /// and the value is applied anyway. PropertyChanged is raised on every set, even when the
        /// value is unchanged.
        /// </summary>
        public bool FollowMode
        {
            get => followMode;
            set
            {
                if (!value)
                {
                    CancelCurrentFollowModeActivation();
                }
                else if(EditMode)
                {
                    log.With(nameof(QueueViewModel), nameof(ActivateFollowMode))
                    .Write("Set Follow Mode to true when Edit Mode is active - this should not occur");
                }

                followMode = value;
                RaisePropertyChanged(nameof(FollowMode));
                Mvx.IoCProvider!.Resolve<ILog>().With(nameof(QueueViewModel), nameof(FollowMode)).Write("Follow mode set to " + value.ToString().ToLowerInvariant());
            }
        }

        #endregion Edit mode

        #region Favourites

        /// <summary>
        /// Written only by UpdateFavouritesAction. They back the favourite commands' CanExecute and
        /// the two exposed action flags.
        /// </summary>
        private bool CanFavourite { get; set; }
        private bool CanUnFavourite { get; set; }

        public int FavouritableSelectedPresetsCount => favouritableSelectedPresets.Count();
        public int UnfavouritableSelectedPresetsCount => unfavouritableSelectedPresets.Count();

        /// <summary>
        /// Sorts the selected favouritable presets into not-yet-favourited and already-favourited
        /// sets. Favourite is enabled when any favouritable preset is not favourited; unfavourite
        /// only when all of them are. Example: 3 favouritable with 1 unfavourited turns favourite
        /// on and unfavourite off. All 3 favourited is the reverse, and none favouritable turns
        /// both off.
        /// </summary>
        private void UpdateFavouritesAction()
        {
            var favourablePresentExists = false;
            var unFavourablePresentExists = false;

            favouritableSelectedPresets.Clear();
            unfavouritableSelectedPresets.Clear();

            foreach (var preset in SelectedPresets)
            {
                var isFavouritable = favouritesManager.CanFavourite(preset);
                favourablePresentExists |= isFavouritable;

                if (isFavouritable)
                {
                    var isFavourited = favouritesManager.IsFavourited(preset);
                    if (!isFavourited)
                    {
                        favouritableSelectedPresets.Add(preset);
                    }
                    else
                    {
                        unfavouritableSelectedPresets.Add(preset);
                    }

                    unFavourablePresentExists |= !isFavourited;
                }
            }

            RaisePropertyChanged(nameof(FavouritableSelectedPresetsCount));
            RaisePropertyChanged(nameof(UnfavouritableSelectedPresetsCount));

            CanFavourite = favourablePresentExists && unFavourablePresentExists; ;
            CommandFavourite.RaiseCanExecuteChanged();

            CanUnFavourite = favourablePresentExists && !unFavourablePresentExists;
            CommandUnFavourite.RaiseCanExecuteChanged();

            RaisePropertyChanged(nameof(FavouriteActionEnabled));
            RaisePropertyChanged(nameof(ShowUnFavouriteAction));
        }

        /// <summary>
        /// Any change in favourites triggers a recompute for the current selection.
        /// </summary>
        private void WhenFavouritesChange(object? sender, EventArgs e)
        {
            UpdateFavouritesAction();
        }

        #endregion Favourites

        #region Add to Kloud Playlist

        /// <summary>
        /// Same rule as deleting a selection: Available and at least one non-header item selected.
        /// </summary>
        private bool CanAddToKloudPlaylists()
        {
            return Available && SelectedCount > 0;
        }

        /// <summary>
        /// Registers the selected presets' actions under "Queue" first, because the addToPlaylist
        /// route named in the query reads actions from that registration.
        /// </summary>
        private void AddToKloudPlaylists()
        {
            var providedActions = PresetActionsSnapshot.FromPresets(SelectedPresets);

            Mvx.IoCProvider!.Resolve<IActionsSnapshotManager>().Register("Queue", providedActions);

            var query = new StringBuilder(512);
            query.Append("addToPlaylist");
            query.Append('?');
            query.Append("ss=Queue");
            query.Append('&');
            query.Append("presetSrc=preset.Queue");
            query.Append('&');
            query.Append("serviceList=api.vendor.example");

            NavigationService.NavigateInto("Queue", query.ToString());
        }

        /// <summary>
        /// SelectedItems returns a list copy, so deselecting inside the loop does not modify the
        /// collection being enumerated.
        /// </summary>
        private void ClearSelected()
        {
            foreach (var selectedItem in SelectedItems)
            {
                CommandDeselectQueueItem.Execute(selectedItem);
            }
        }

        #endregion Add to Kloud Playlist

        #region StateReflectors

        /// <summary>
        /// Walks the list with a running index and records each header's group range from its
        /// Offsets, relative to the header's own position. The map is built in full and then
        /// swapped in.
        /// </summary>
        private void IndexGroups()
        {
            var lookup = new Dictionary<IQueueItemHeader, Range>();
            var pointer = -1;

            foreach (var item in QueueItems)
            {
                pointer++;
                var header = item as IQueueItemHeader;
                if (header != null)
                {
                    var rangeOfGroup = header.Offsets.Offset(pointer);
                    lookup[header] = rangeOfGroup;
                }
            }

            GroupLookup = lookup;
        }

        /// <summary>
        /// Returns the first header whose range contains the index. When none does, the default
        /// pair's Key is null.
        /// </summary>
        private IQueueItemHeader GetGroupHeaderForItemAt(int groupItemIndex)
        {
            return GroupLookup.Where(kvp => kvp.Value.Contains(groupItemIndex)).FirstOrDefault().Key;
        }

        /// <summary>
        /// True when every item in the header's range is selected, or when the range holds no
        /// items. A range that runs past the list end is cut back from its start. Example: with 10
        /// items and a group starting at 7, the length becomes 9 - 7 = 2. An unknown header gets a
        /// default Range.
        /// </summary>
        private bool ShouldSelectHeader(IQueueItemHeader headerItem)
        {
            var relevantRange = GroupLookup.GetValueOrDefault(headerItem);
            var relevantItems = new List<IQueueItem>();

            if (relevantRange.Minimum < QueueItems.Count)
            {
                if (relevantRange.Maximum < QueueItems.Count)
                {
                    relevantItems = QueueItems.ElementsInRange(relevantRange).ToList();
                }
                else
                {
                    var lastQueueIndex = QueueItems.IndexOf(QueueItems.Last());
                    var difference = (uint)(lastQueueIndex - relevantRange.Start);
                    var groupTracksAfterDeletion = new Range(relevantRange.Start, difference);
                    relevantItems = QueueItems.ElementsInRange(groupTracksAfterDeletion).ToList();
                }
            }

            return relevantItems.Count <= 0 || !relevantItems.Any(gI => !selectedItems.Contains(gI));
        }

        /// <summary>
        /// Brings every header's selection in line with its group and reports whether the set's
        /// count changed.
        /// </summary>
        private bool UpdateGroupSelection()
        {
            var selectionCountBefore = selectedItems.Count;
            foreach (var headerItem in GroupLookup.Keys)
            {
                if (ShouldSelectHeader(headerItem))
                {
                    selectedItems.Add(headerItem as IQueueItem);
                }
                else
                {
                    selectedItems.Remove(headerItem as IQueueItem);
                }
            }

            var selectedItemsAfter = selectedItems.Count;
            return selectedItemsAfter != selectionCountBefore;
        }

        #endregion StateReflectors

        #region viewmodelstatereflectors

        /// <summary>
        /// Virtual so subclasses can react to state changes. The base version only refreshes the
        /// state and error-text bindings.
        /// </summary>
        protected virtual void DidMoveToState(EQueueViewModelState newState, string? statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(ErrorMessageText));
        }

        public string ErrorMessageText => viewModelState.StateMessage;

        public string UnavailableText => textProvider.Text("Queue unavailable", "Queue unavailable");
        public EQueueViewModelState ViewModelState => viewModelState.CurrentState;

        #endregion viewmodelstatereflectors

        #region helpers

        /// <summary>
        /// Routes every action through the shared store.
        /// </summary>
        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        #endregion helpers
    }
}
