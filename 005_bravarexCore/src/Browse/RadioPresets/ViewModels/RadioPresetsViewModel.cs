/*
 * Backs the radio presets page by following the RadioPresetsState slice of the Redux store. Each
 * new state sets the source and provider names and the page title. It also wraps the presets as
 * RadioPreset items and maps the store status to a page state. The collection change and the state
 * move are then queued to the main thread. There the visible list is either rebuilt, when the
 * count differs, or patched index by index. Disposal stops any queued work and ends the store
 * subscription.
 */
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Support;
using meldaTo;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using bravarex.Core.Navigation;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;

namespace bravarex.Core.Browse.RadioPresets.ViewModels
{
    public class RadioPresetsViewModel : BravarexViewModelBase<DefaultViewModelParams>, IRadioPresetsViewModel
    {
        public RadioPresetsViewModel() : base(null, null, null, null, null) // Empty Ctor necessary to conform to common View Model Structure
        {
            tagManager = new TagManager();
            disposeHandler = new DisposeHandler();

            radioPresetComparer = new RadioPresetComparer();
            presetsCollection = new ObservableItemCollection<IRadioPreset>();

            viewModelState = new ViewModelStateComponent<ERadioPresetViewModelState>(
                ERadioPresetViewModelState.Loading, DidMoveToState);

            // Shared commands handed to every RadioPreset row. Play starts the underlying preset,
            // and pin navigates to the pin selection for that preset.
            CommandPlay = new MvxCommand<IRadioPreset>(p => p.MediaPreset.Play());
            CommandPinPreset = new MvxCommand<IRadioPreset>(p =>
            {
                var navigateMetadata = NavigateMetadataInformation.ShowPinSelection(p.MediaPreset, "preset.Radio");
                NavigationService.NavigateInto(SourceHandler, navigateMetadata);
            });

            // RadioPresetsState does not override equality, so DistinctUntilChanged drops only
            // repeats of the same instance. The reducer returns the same instance for actions it
            // does not handle.
            storeSubscription = store.Select(state => state.Browse.RadioPresetsState)
                .DistinctUntilChanged()
                .Subscribe(state =>
                {
                    // Errors from an update are logged here so they do not escape the observer
                    // callback.
                    try
                    {
                        UpdateViewModel(state);
                    }
                    catch (Exception e)
                    {
                        log.With("RadioPresetsViewModel", "StoreSubscription").Write("Failed", e);
                    }
                }
            );
        }

        #region Data

        public ERadioPresetViewModelState ViewModelState => viewModelState.CurrentState;

        public string ErrorMessageText => viewModelState.StateMessage;

        /// <summary>
        /// Passed to the state component as its callback. It raises both bindings so the view
        /// rereads the message and the state together.
        /// </summary>
        public virtual void DidMoveToState(ERadioPresetViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(() => ErrorMessageText);
            RaisePropertyChanged(() => ViewModelState);
        }

        public ObservableCollection<IRadioPreset> RadioPresets => presetsCollection;

        #endregion Data

        #region Commands

        public IMvxCommand<IRadioPreset> CommandPlay { get; }
        public IMvxCommand<IRadioPreset> CommandPinPreset { get; }

        #endregion Commands

        #region Properties

        public string SourceName
        {
            get => sourceName;

            private set => SetProperty(ref sourceName, value);
        }

        public string ProviderName
        {
            get => providerName;

            private set => SetProperty(ref providerName, value);
        }

        #endregion Properties

        public override void OnInitialized()
        {
        }

        // Private methods ----------------------------------------------------
        private void UpdateViewModel(RadioPresetsState presetState)
        {
            SourceName = presetState.ConfiguredSourceName;
            ProviderName = presetState.PresetProviderName;
            // The page is titled as the Browse cell that opens it.
            PageTitle = string.IsNullOrEmpty(SourceName) ? RadioPresetsCellViewModel.kDefaultName : SourceName;

            // Wrapping runs on the subscription's thread, before the hop to the main thread. It
            // creates new RadioPreset objects on every update.
            IReadOnlyList<IRadioPreset> newPresets = WrapRadioPresets(presetState.PresetList);
            // For example, Unavailable shows the Empty state and WaitingForRoom shows Loading.
            ERadioPresetViewModelState newViewModelState = kStateMap[presetState.CurrentStatus];

            // WhenNotDisposed skips this queued work if the view model was disposed before the
            // main thread reached it.
            InvokeOnMainThreadAsync(() =>
                disposeHandler.WhenNotDisposed(() =>
                {
                    // Snapshot taken when the change runs, so the diff compares against the
                    // collection as the updates queued before this one left it.
                    var oldPresets = new List<IRadioPreset>(RadioPresets);

                    // Example: old [A, B, C] and new [A, B2, C] have equal counts, so only index 1
                    // is replaced. Old three and new four take the reset path, which clears the
                    // list and adds all four. Two empty lists take the patch path, where the loop
                    // does nothing.
                    var countsChanged = oldPresets.Count != newPresets.Count;
                    var collectionUpdateAction = countsChanged ? ResetPresetList(newPresets) : UpdatePresetList(oldPresets, newPresets);

                    // The list is changed before the state move, so the presets are already in
                    // place when the state properties are raised.
                    collectionUpdateAction();
                    viewModelState.MoveToState(newViewModelState);
                }));
        }

        private IReadOnlyList<IRadioPreset> WrapRadioPresets(IEnumerable<IMediaPreset> presetList)
        {
            var radioPresets = new List<IRadioPreset>();

            foreach (var mediaPreset in presetList)
            {
                var radioPreset = new RadioPreset(mediaPreset, tagManager, radioPresetComparer, CommandPinPreset, CommandPlay);

                radioPresets.Add(radioPreset);
            }

            return radioPresets;
        }

        /// <summary>
        /// Indexes newPresets with positions from oldPresets, so it relies on the caller having
        /// checked that the counts match. Rows the comparer judges equal keep their existing
        /// wrapper, and only differing rows are replaced.
        /// </summary>
        private Action UpdatePresetList(IReadOnlyList<IRadioPreset> oldPresets, IReadOnlyList<IRadioPreset> newPresets)
        {
            return () =>
            {
                for (var presetIndex = 0; presetIndex < oldPresets.Count; presetIndex++)
                {
                    var oldPreset = oldPresets[presetIndex];
                    var newPreset = newPresets[presetIndex];

                    if (!radioPresetComparer.Equals(oldPreset, newPreset))
                    {
                        presetsCollection[presetIndex] = newPreset;
                    }
                }
            };
        }

        /// <summary>
        /// Clear and AddRange run together inside one PerformUpdates call on the item collection.
        /// </summary>
        private Action ResetPresetList(IEnumerable<IRadioPreset> newPresets)
        {
            return () =>
            {
                presetsCollection.PerformUpdates(collection =>
                {
                    collection.Clear();

                    collection.AddRange(newPresets);
                });
            };
        }

        #region IDisposable

        /// <summary>
        /// The dispose handler goes first so main-thread work already queued by UpdateViewModel is
        /// skipped. Disposing the store subscription then stops further updates.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposeHandler.Dispose();

                storeSubscription.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable

        /// <summary>
        /// Covers the four store statuses: WaitingForRoom, Unavailable, Error and Available.
        /// </summary>
        private static readonly Dictionary<ERadioPresetStatus, ERadioPresetViewModelState> kStateMap = new()
        {
            { ERadioPresetStatus.WaitingForRoom, ERadioPresetViewModelState.Loading },
            { ERadioPresetStatus.Unavailable, ERadioPresetViewModelState.Empty },
            { ERadioPresetStatus.Error, ERadioPresetViewModelState.Error },
            { ERadioPresetStatus.Available, ERadioPresetViewModelState.PresetsAvailable }
        };
        private readonly IDisposable storeSubscription;

        private readonly DisposeHandler disposeHandler;

        private readonly RadioPresetComparer radioPresetComparer;
        private readonly ObservableItemCollection<IRadioPreset> presetsCollection;

        private readonly ITagManager tagManager;

        private string sourceName;
        private string providerName;

        private readonly IViewModelStateComponent<ERadioPresetViewModelState> viewModelState;
    }
}
