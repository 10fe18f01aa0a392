/*
 * Watches the app store and, each time the selected room's source state changes, rebuilds a list
 * of view models for that room's external sources and picks one of three display states. The list
 * view model owns the SourceViewModel items it creates: it disposes the old items when it replaces
 * the list or switches to a state with no list, and again when it is itself disposed. Each
 * SourceViewModel wraps one source record and offers a pin command. That command carries a media
 * preset describing the source, and its enabled state is re-checked whenever the pins manager's
 * controller stream emits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Pins;
using bravarex.Core.SelectedRoom.Store;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using Redux;

namespace bravarex.Core.Device.ViewModels.Sources
{
    internal class SourceListViewModel : MvxViewModel, ISourceListViewModel, IDisposable
    {
        private readonly ILog log;
        private readonly IStore<AppState> store;
        private readonly IPinsManager pinsManager;
        private readonly IDisposable storeSubscription;
        private readonly INavigationService navigationService;
        private readonly Action<ESourceListViewModelState> onViewModelStateChanged;
        private readonly ViewModelStateComponent<ESourceListViewModelState> viewModelStateComponent;
        private IReadOnlyList<ISourceViewModel> sourceList;

        public SourceListViewModel(ILog log,
                                    IStore<AppState> store,
                                    INavigationService navigationService,
                                    IPinsManager pinsManager,
                                    Action<ESourceListViewModelState> onViewModelStateChanged)
        {
            this.log = log;
            this.store = store;
            this.pinsManager = pinsManager;
            this.navigationService = navigationService;
            this.onViewModelStateChanged = onViewModelStateChanged;
            sourceList = Array.Empty<ISourceViewModel>();
            viewModelStateComponent = new ViewModelStateComponent<ESourceListViewModelState>(
                                                                                            ESourceListViewModelState.Default,
                                                                                            DidMoveToState);

            // DistinctUntilChanged compares successive SourceState values with default equality,
            // so store updates that leave the source state equal do not rebuild the list; the
            // subscription lasts until Dispose.
            storeSubscription = ((IObservable<AppState>)this.store).DistinctUntilChanged(s => s.SelectedRoom.SourceState)
                                            .Subscribe(state => UpdateViewModel(state.SelectedRoom.Id, state.SelectedRoom.SourceState));

            // Uses the RoomId stored in the source item when the list was built, not the room
            // selected at the moment the command runs.
            CommandPlaySource = new MvxCommand<ISourceViewModel>(
                                (source) => this.store.Dispatch(new SourcePlay(source.RoomId, source.Id)));

            // The sources configured are the selected room's device's.
            CommandConfigureSources = new MvxCommand(() => this.navigationService.NavigateInto("Rooms", $"configure-sources?device-udn={this.store.GetState().SelectedRoom.Id}"));
        }

        #region ISourceListViewModel

        public ESourceListViewModelState ViewModelState => viewModelStateComponent.CurrentState;

        /// <summary>
        /// Only MoveToShowSourceListState assigns through this setter and raises a Sources change;
        /// the other two state methods write the field directly, so the view learns of those
        /// changes through the ViewModelState notification only.
        /// </summary>
        public IReadOnlyList<ISourceViewModel> Sources
        {
            get => sourceList;
            private set => SetProperty(ref sourceList, value);
        }

        public IMvxCommand CommandConfigureSources { get; }

        public IMvxCommand<ISourceViewModel> CommandPlaySource { get; }

        #endregion

        /// <summary>
        /// Worked cases: any external source, configured or not, shows the list; no external
        /// sources but NumberOfInvisibleExternalSources = 2 gives AllInvisible; no external sources
        /// and a count of 0 (or below) gives NoExternal.
        /// </summary>
        private void UpdateViewModel(string currentRoomId, SelectedRoomSourceState sourceState)
        {
            // Exceptions are logged here rather than thrown out of the store subscription's
            // callback.
            try
            {
                var hasConfiguredExternalSource = sourceState.Configured
                    .Where(s => SourceExtensions.IsSourceExternal(s.Type))
                    .Any();

                var hasUnconfiguredExternalSourceNotConfigured = sourceState.Unconfigured
                    .Where(s => SourceExtensions.IsSourceExternal(s.Type))
                    .Any();

                var hasExternalSources = hasConfiguredExternalSource ||
                    hasUnconfiguredExternalSourceNotConfigured;

                if (!hasExternalSources && sourceState.NumberOfInvisibleExternalSources <= 0)
                    MoveToNoExternalSourceState();
                else if (hasExternalSources)
                    MoveToShowSourceListState(currentRoomId, sourceState);
                else
                    MoveToShowConfigureMessageState(currentRoomId);
            }
            catch (Exception e)
            {
                log.With(nameof(SourceListViewModel), nameof(UpdateViewModel)).Write("Store subscription failed", e);
            }
        }

        private void MoveToNoExternalSourceState()
        {
            // Old items are disposed before the field is replaced, ending their pins-manager
            // subscriptions.
            DisposeOfSourceList(sourceList);

            sourceList = Array.Empty<ISourceViewModel>();
            viewModelStateComponent.MoveToState(ESourceListViewModelState.NoExternal);
        }

        private void MoveToShowConfigureMessageState(string currentRoomId)
        {
            DisposeOfSourceList(sourceList);

            sourceList = Array.Empty<ISourceViewModel>();
            viewModelStateComponent.MoveToState(ESourceListViewModelState.AllInvisible);
        }

        /// <summary>
        /// Configured sources come first and unconfigured ones after, each group sorted by name on
        /// its own. For example, configured "Zone" and unconfigured "Aux" give Zone, then Aux.
        /// </summary>
        private void MoveToShowSourceListState(string currentRoomId, SelectedRoomSourceState sourceState)
        {
            var list = new List<ISourceViewModel>();
            // These queries are lazy, so the SourceViewModel objects, each with its own pins
            // subscription, are only created when AddRange enumerates them.
            var mappedConfigured = sourceState.Configured
                .Where(s => SourceExtensions.IsSourceExternal(s.Type))
                .OrderBy(s => s.Name)
                .Select(s => new SourceViewModel(currentRoomId, s, navigationService, pinsManager));

            var mappedUnconfigured = sourceState.Unconfigured
                .Where(s => SourceExtensions.IsSourceExternal(s.Type))
                .OrderBy(s => s.Name)
                .Select(s => new SourceViewModel(currentRoomId, s, navigationService, pinsManager));

            list.AddRange(mappedConfigured);
            list.AddRange(mappedUnconfigured);

            // The new list is published before the old items are disposed, so bound views switch
            // to live items first.
            var disposeList = Sources;
            Sources = list;
            DisposeOfSourceList(disposeList);
            viewModelStateComponent.MoveToState(ESourceListViewModelState.Default);
        }

        /// <summary>
        /// Only SourceViewModel instances are disposed; any other ISourceViewModel in the list is
        /// left as it is.
        /// </summary>
        private void DisposeOfSourceList(IEnumerable<ISourceViewModel> sourceList)
        {
            foreach (var source in sourceList)
            {
                (source as SourceViewModel)?.Dispose();
            }
        }

        private void DidMoveToState(ESourceListViewModelState newState, string errorMessage)
        {
            // ViewModelState is computed from the state component, so it needs an explicit
            // notification on each transition.
            RaisePropertyChanged(nameof(ViewModelState));

            onViewModelStateChanged?.Invoke(newState);
        }

        public void Dispose()
        {
            // Dispose of this and derived classes..
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose of Managed resources..
                storeSubscription.Dispose();
                // After disposal Sources returns null rather than an empty list.
                if (sourceList != null) DisposeOfSourceList(sourceList);

                sourceList = null;
            }
        }
    }

    public class SourceViewModel : ISourceViewModel, IDisposable
    {
        private readonly SourceState state;
        private readonly IDisposable subscription;

        public SourceViewModel(string roomId,
                                SourceState state,
                                INavigationService navigationService,
                                IPinsManager pinsManager)
        {
            RoomId = roomId;
            // Must be set before the next line, because Name, Udn, SystemName and Artwork all read
            // from state.
            this.state = state;

            // Built once per item, so the preset captures the source's values at construction
            // time.
            var presetWrapper = new SourcePresetWrapper(Name, Udn, SystemName, Artwork);

            // If AvailableControllers emits during Subscribe, CommandPin is still unassigned at
            // that point, and the null-conditional skips the call.
            subscription = pinsManager.AvailableControllers
                .Subscribe(_ => CommandPin?.RaiseCanExecuteChanged());

            // Enabled only while no navigation is running and the pins manager accepts this preset
            // for the room; only controller emissions trigger a re-check, not changes to
            // IsNavigating.
            CommandPin = new MvxCommand(() =>
            {
                var navigateParams = NavigateMetadataInformation.ShowPinSelection(presetWrapper, "preset.House");

                navigationService.NavigateInto("Rooms", navigateParams);
            }, () => !navigationService.IsNavigating && pinsManager.CanPinToDevice(roomId, presetWrapper));
        }

        #region Disposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the can-execute refreshes; the owning list calls this when it drops the
                // item.
                subscription.Dispose();
            }
        }

        #endregion

        #region ISourceViewModel

        public string RoomId { get; }

        public string Id => state.Id;

        public string Udn => state.Udn;

        public string Name => state.Name;

        public string SystemName => state.SystemName;

        /// <summary>
        /// Recomputed on every read from the source type and system name.
        /// </summary>
        public string Artwork => ExternalInputUri.MakeUri(state.Type, state.SystemName);

        public bool Selected => state.Selected;

        public IMvxCommand CommandPin { get; }

        #endregion

        /// <summary>
        /// Serves only as a tagged description of the source for the pin selection screen; it
        /// cannot be played and yields no identifier.
        /// </summary>
        private class SourcePresetWrapper : MediaPreset
        {
            /// <summary>
            /// Static, so the mode string is computed once and shared by all wrappers.
            /// </summary>
            private static readonly string kPinMode = CyreTro.Os.App.Pins.PinExtensions.ToModeString(CyreTro.Os.App.Pins.EPinMode.Source);
            private static readonly ITagManager tagManager = new TagManager();

            public SourcePresetWrapper(string name, string udn, string systemName, string artwork)
                : base()
            {
                Add(tagManager.Audio.Title, name);
                Add(tagManager.Audio.Artwork, artwork);

                // The source's udn is the only extra parameter carried in the pin URI.
                var presetInfo = new Dictionary<string, string>() { { "udn", udn } };
                var pinType = CyreTro.Os.App.Pins.EPinType.Invocable;
                // The URI combines the source pin mode, the invocable pin type, the system name
                // and the udn, and is stored alongside the mode and type tags below.
                var pinUri = CyreTro.Os.App.Pins.PinHelpers.BuildPinUri(kPinMode, pinType, systemName, presetInfo);

                Add(tagManager.Pins.Mode, kPinMode);
                Add(tagManager.Pins.Type, pinType.ToTypeString());
                Add(tagManager.Pins.Uri, pinUri);
            }

            public override System.Threading.Tasks.Task Play()
            {
                throw new InvalidOperationException("Play should never be called on a SourcePresetWrapper");
            }

            public override IMediaPresetIdentifier CreateIdentifier()
            {
                return null;
            }
        }
    }
}
