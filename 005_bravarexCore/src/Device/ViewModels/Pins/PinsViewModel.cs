/*
 * Presents the pins of the current room to a view. The constructor subscribes to the pins
 * manager's room state stream, and each new state updates the device identifier, pin count, page
 * state and pin collection. Service statuses become page states through a static map, and every
 * state change raises notifications for the state, message and availability properties. Dispose
 * ends the subscription and releases the collection.
 */
using meldaTo;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using bravarex.Core.Pins;
using bravarex.Core.Common.ViewModels;
using Redux;
using System.Collections.ObjectModel;
using bravarex.Core.Settings;
using bravarex.Core.Settings.TorneLio.Store;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using bravarex.Core.Navigation;

namespace bravarex.Core.Device.ViewModels.Pins
{
    public class PinsViewModel : MvxViewModel, IPinsViewModel, IDisposable
    {
        // Map service statuses to page sate, as opposed to service state
        private static readonly Dictionary<EPinsStatus, EPinsViewModelState> kStatusToViewModelStateMap = new()
        {
            { EPinsStatus.WaitingForRoom, EPinsViewModelState.Waiting },
            { EPinsStatus.Unsupported, EPinsViewModelState.Unsupported },
            { EPinsStatus.Empty, EPinsViewModelState.Empty },
            { EPinsStatus.Error, EPinsViewModelState.Error },
            { EPinsStatus.HasPins, EPinsViewModelState.PinsAvailable },
        };

        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly IPinsManager pinsManager;
        private readonly PinCollection pinsCollection;
        private readonly INavigationService navService;
        private readonly IDisposable currentRoomPinsWatcher;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IEqualityComparer<IPin> pinsComparer;
        private readonly ViewModelStateComponent<EPinsViewModelState> viewModelState;
        private uint devicePinCount;
        /// <summary>
        /// Starts empty, so the play command cannot execute until the first state supplies a device
        /// identifier.
        /// </summary>
        private string subscribedUdn = string.Empty;

        public PinsViewModel(ILog log,
            IStore<AppState> store,
            IWatchableThread thread,
            IPinsManager pinsManager,
            ILocalisedTextProvider textProvider,
            INavigationService navService)
        {
            this.log = log;
            this.thread = thread;
            this.navService = navService;
            this.pinsManager = pinsManager;
            this.textProvider = textProvider;
            viewModelState = new(EPinsViewModelState.Waiting, DidMoveToState);
            pinsComparer = new PinsComparer();
            // The collection gets the comparer, the text provider, a callback that runs actions on
            // the main thread, and a predicate that always returns false.
            pinsCollection = new(pinsComparer, this.textProvider, a => InvokeOnMainThreadAsync(a, true),
                                () => false);

            CommandPlayPin = new MvxCommand<IPin>(
                pin => pinsManager.InvokePin(subscribedUdn, pin.MediaPreset),
                _ => !string.IsNullOrEmpty(subscribedUdn));
            CommandReportIssue = new MvxCommand(() =>
            {
                // The prefix goes to the store before navigation, so it is set by the time the
                // problem page opens.
                store.Dispatch(new TorneLioSetMessagePrefix("[Pins~ServiceError]"));
                SettingsNavigationHandler.NavigateToTorneLioProblemSolution(navService);
            });

            // Because the subscription starts here, a source that emits at once can update the
            // view model during construction; DistinctUntilChanged drops a state equal to the
            // previous one.
            currentRoomPinsWatcher = this.pinsManager.CurrentRoomPinsState.DistinctUntilChanged().Subscribe(UpdateViewModel);
        }

        public string ErrorMessageText => viewModelState.StateMessage;

        public EPinsViewModelState ViewModelState => viewModelState.CurrentState;

        /// <summary>
        /// True for every state other than Waiting and Unsupported, so Empty and Error also count
        /// as available.
        /// </summary>
        public bool PinsAvailable => viewModelState.CurrentState != EPinsViewModelState.Waiting
                                    && viewModelState.CurrentState != EPinsViewModelState.Unsupported;

        public ObservableCollection<IPin> PinCollection => pinsCollection;

        public uint DevicePinCount {
            get => devicePinCount;
            private set => SetProperty(ref devicePinCount, value);
        }

        public IMvxCommand CommandReportIssue { get; }

        public IMvxCommand<IPin> CommandPlayPin { get; }

        /// <summary>
        /// Both arguments are ignored; the raised properties read their values back from the state
        /// component.
        /// </summary>
        private void DidMoveToState(EPinsViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(ErrorMessageText));
            RaisePropertyChanged(nameof(PinsAvailable));
        }

        private void UpdateViewModel(PinsState state)
        {

            try
            {
                subscribedUdn = state.SubscribedUdn;
                DevicePinCount = state.DevicePinCount;
                // A status missing from the map throws here and is logged below; the identifier
                // and pin count set above stay updated, but the page state and collection keep
                // their previous values.
                var viewModelViewState = kStatusToViewModelStateMap[state.CurrentStatus];
                viewModelState.MoveToState(viewModelViewState, null, false);
                pinsCollection.UpdateCollection(subscribedUdn, state.ThePins);
                // The play command's ability to execute depends on the identifier, so it is
                // re-queried after each update.
                CommandPlayPin.RaiseCanExecuteChanged();
            }
            catch (Exception e)
            {
                log.With(nameof(PinsViewModel), nameof(UpdateViewModel))
                    .Write($"Store subscription failed", e);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, nothing is released.
            if (disposing)
            {
                currentRoomPinsWatcher.Dispose();
                pinsCollection.Dispose();
            }
        }
    }
}
