using MvvmCross;
using MvvmCross.Commands;

using bravarex.Core.Pins;
using bravarex.Core.ValueConverters.MediaMetadata;

using meldaTo;

using CyreTro.Os.App;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;


namespace bravarex.Core.Common.ViewModels.PinsSelection
{
    /// <summary>
    /// Provides parameters that can be passed by consumers to
    /// the <see cref="IPinsSelectionViewModel"/>'s 
    /// <see cref="IBravarexViewModel.Init(IBravarexViewModelParams)"/>
    /// implementation.
    /// 
    /// Either the <see cref="DatumToPin"/> or <see cref="PresetToPin"/>
    /// must be set.
    /// </summary>
    internal class PinsSelectionViewModelParams : BravarexViewModelParams,
                                                  IPinsSelectionViewModelParams
    {
        public PinsSelectionViewModelParams(
            string sourceHandler, 
            string segment,
            IMediaDatum datum,
            string mediaEndpointId) : base(sourceHandler, segment)
        {
            DatumToPin = datum;
            MediaEndpointId = mediaEndpointId;
        }
        
        public PinsSelectionViewModelParams(
            string sourceHandler, 
            string segment,
            IMediaPreset preset,
            string presetSource) : base(sourceHandler, segment)
        {
            PresetToPin  = preset;
            PresetSource = presetSource;
        }
        
        /// <summary>
        /// The <see cref="IMediaEndpoint.Id"/> of the pins to edit.
        /// </summary>
        public string MediaEndpointId { get; set; }
        
        /// <summary>
        /// The <see cref="IMediaDatum"/> that the
        /// <see cref="PinsSelectionViewModel"/> should edit
        /// the selected pin with.
        /// 
        /// Will be <c>null</c> if <see cref="PresetToPin"/>
        /// is not.
        /// </summary>
        public IMediaDatum DatumToPin { get; set; }
        
        /// <summary>
        /// The ID/Source (i.e.: Airable) of the
        /// <see cref="PresetToPin"/>, if not
        /// <c>null</c>.
        /// </summary>
        public string PresetSource { get; set; }
        
        /// <summary>
        /// The source <see cref="IMediaPreset"/> that the
        /// <see cref="PinsSelectionViewModel"/> should edit
        /// the selected pin with.
        /// 
        /// Will be <c>null</c> if <see cref="DatumToPin"/>
        /// is not.
        /// </summary>
        public IMediaPreset PresetToPin { get; set; }
        
        /// <summary>
        /// <c>true</c> if <see cref="DatumToPin"/> was
        /// provided in the constructor.
        /// </summary>
        public bool IsDatum => DatumToPin != null;
        
        /// <summary>
        /// <c>true</c> if <see cref="PresetToPin"/> was
        /// provided in the constructor.
        /// </summary>
        public bool IsPreset => PresetToPin != null;
    }

    /// <summary>
    /// Provides the user with a list of one or more <see cref="IPin"/>s
    /// that are available for editing items.
    /// 
    /// Should be initialised with <see cref="IPinsSelectionViewModelParams"/>.
    /// </summary>
    public class PinsSelectionViewModel : BravarexViewModelBase<IPinsSelectionViewModelParams>,
                                          IPinsSelectionViewModel
    {
        private const string kSourceId = "pins-selection";

        /// <summary>
        /// Both Empty and HasPins count as PinsAvailable, so a room without pins still lets the
        /// user select a slot; a status missing from this table throws KeyNotFoundException in
        /// UpdateViewModel.
        /// </summary>
        private readonly static IReadOnlyDictionary<EPinsStatus, EPinsSelectionViewModelState> kViewModelStateLookup =
                                    new Dictionary<EPinsStatus, EPinsSelectionViewModelState>
        {
            { EPinsStatus.WaitingForRoom,  EPinsSelectionViewModelState.Loading },
            { EPinsStatus.Unsupported,     EPinsSelectionViewModelState.Unavailable },
            { EPinsStatus.Empty,           EPinsSelectionViewModelState.PinsAvailable },
            { EPinsStatus.HasPins,         EPinsSelectionViewModelState.PinsAvailable },
            { EPinsStatus.Error,           EPinsSelectionViewModelState.Error }
        };
        
        private readonly string currentRoomId;
        
        private readonly IPinsManager pinsManager;
        private readonly PinsComparer pinComparer;
        private readonly PinCollection pinCollection;
        
        private readonly IDisposable availableControllerSubscription;
        private readonly ViewModelStateComponent<EPinsSelectionViewModelState> viewModelState;
        
        private uint devicePinMax;
        private bool shufflePin;
        private bool canShuffle;
        private bool canPinToDevice;

        private IDisposable controllerSubscription;

        public PinsSelectionViewModel() : base()
        {
            pinsManager = MvvmCross.Mvx.IoCProvider.Resolve<IPinsManager>();
            pinComparer = new PinsComparer();
            viewModelState = new ViewModelStateComponent<EPinsSelectionViewModelState>(EPinsSelectionViewModelState.Loading,
                                                                        DidMoveToState);

            pinCollection = new PinCollection(pinComparer, textProvider,
                                              action =>
                                              {
                                                  // Pin collection updates are marshalled to the main
                                                  // thread because the pin state arrives from the
                                                  // manager's observable.
                                                  InvokeOnMainThreadAsync(action);  // Marshal to app main thread
                                              },
                                              () => true);

            // N.B.: Ever-so-lightly hacky;
            //  There's no clear/simple way to obtain the currently
            //  selected room
            currentRoomId = store.GetState().House.CurrentRoom;

            // DistinctUntilChanged drops repeated emissions of the same reference, so an equal but
            // new list still reaches the handler, which then filters by room.
            availableControllerSubscription = 
                pinsManager.AvailableControllers.DistinctUntilChanged()
                                                .Subscribe(OnAvailablePinControllersChanged);

            CommandCloseOpenActions = new MvxCommand(() => NavigationService.ClearOpenActions(SourceHandler));
            PageTitle = textProvider.Text("Pin.Selection.Header", "Choose a Pin");
        }

        public override void OnInitialized()
        {
            // Created here rather than in the constructor because ItemToPin reads Parameters,
            // which is only available after initialisation.
            CommandPinSelect = new MvxCommand<uint>(selectedIndex =>
            {
                // Shuffle is ignored when the item cannot be shuffled, even if the user left the
                // switch on.
                var shuffleApplies = CanShuffle && ShufflePin;
                pinsManager.SetPin(currentRoomId, selectedIndex, ItemToPin, shuffleApplies);

                CommandCloseOpenActions.Execute();
            }, _ => PinsAvailable);

            CanPinToDevice = pinsManager.CanPinToDevice(currentRoomId, ItemToPin);
            CanShuffle     = pinsManager.CanShuffle(ItemToPin);
        }

        #region Properties

        public uint DevicePinMax
        {
            get => devicePinMax;
            private set => this.SetProperty(ref devicePinMax, value);
        }
        
        public bool CanPinToDevice
        {
            // Reports false while loading, unavailable or in error, regardless of the stored flag.
            get => PinsAvailable && canPinToDevice;
            private set => this.SetProperty(ref canPinToDevice, value);
        }

        public bool PinsAvailable => viewModelState.CurrentState != EPinsSelectionViewModelState.Loading
                                        && viewModelState.CurrentState != EPinsSelectionViewModelState.Error
                                        && viewModelState.CurrentState != EPinsSelectionViewModelState.Unavailable;

        // If can't shuffle, don't even show the slider
        public bool CanShuffle
        {
            get => canShuffle;
            private set => this.SetProperty(ref canShuffle, value);
        }
        
        /// <summary>
        /// Whether or not to shuffle the new pin instead of
        /// replacing the item at the selected index.
        /// </summary>
        public bool ShufflePin
        {
            get => shufflePin;
            set => this.SetProperty(ref shufflePin, value);
        }
        
        public ObservableCollection<IPin> PinCollection => pinCollection;

        #region IPinsSelectionViewModelParams Properties

        public string MediaEndpointId => Parameters.MediaEndpointId;
        /// <summary>
        /// Falls back to the preset whenever no datum was given, so it is null if neither was set.
        /// </summary>
        public IMediaMetadata ItemToPin => Parameters.IsDatum 
                                            ? Parameters.DatumToPin
                                            : (IMediaMetadata)Parameters.PresetToPin;
        #endregion IPinsSelectionViewModelParams Properties

        #region IPinsSelectionViewModel Properties

        public string ErrorMessageText => viewModelState.StateMessage;
        public EPinsSelectionViewModelState ViewModelState => viewModelState.CurrentState;

        

        #endregion IPinsSelectionViewModel Properties

        #endregion Properties

        #region Commands

        public IMvxCommand CommandCloseOpenActions { get; }
        public IMvxCommand<uint> CommandPinSelect { get; private set; }

        #endregion Commands

        #region IPinsSelectionViewModel Methods

        public string GetReplaceDialogTitle() => textProvider.Text(key: "Pin.Dialog.Header",
                                                                   comment:  "Replace Pin");
        public string GetCancelDialogOptionText() => textProvider.Text(key: "Pin.Dialog.Cancel",
                                                                        comment:  "Replace Pin Dialog ~~ Cancel Option");
        public string GetReplaceDialogOptionText() => textProvider.Text(key: "Pin.Dialog.Replace",
                                                                        comment:  "Replace Pin Dialog ~~ Replace Option");
        public string GetReplaceDialogText(IPin pinToReplace)
        {
            var titleConverter = new PinTitleValueConverter();
            
            // Have to be *very* explicit about conversion (?!)
            var previousPinTitle = (string)titleConverter.Convert(pinToReplace.MediaPreset,
                                                                  typeof(IMediaPreset),
                                                                  null,
                                                                  null);
            var newPinTitle      = (string)titleConverter.Convert(ItemToPin,
                                                                  null,
                                                                  null,
                                                                  null);

            return string.Format(textProvider.Text(key: "Pin.Dialog.BodyFormat",
                                                   comment:  "Replace pin body format"),
                                 previousPinTitle, newPinTitle);
        }

        #endregion IPinsSelectionViewModel Methods

        #region Helpers

        /// <summary>
        /// Derived properties read the state component, so they are all raised on each state
        /// change.
        /// </summary>
        private void DidMoveToState(EPinsSelectionViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(ErrorMessageText));
            RaisePropertyChanged(nameof(PinsAvailable));
            RaisePropertyChanged(nameof(CanPinToDevice));
        }

        /// <summary>
        /// The status lookup throws for an unknown status; the caller catches and logs it, leaving
        /// the view model in its previous state.
        /// </summary>
        private void UpdateViewModel(PinsState state)
        {
            DevicePinMax = state.DevicePinMax;
            var newState = kViewModelStateLookup[state.CurrentStatus];
            viewModelState.MoveToState(newState);

            // Re-check if the item can be pinned, in case the hardware
            // changed (but not the room)
            if (Parameters != null && ItemToPin != null)
            {
                CanPinToDevice = pinsManager.CanPinToDevice(currentRoomId, ItemToPin);
            }
            
            //  Collection should only be copied to, not mutated
            //  (i.e.: do not add items).
            //  Addition to this collection should only really occur
            //  if the data is not from the device (i.e.: configured from
            //  this device)
            //
            //  Otherwise the internal pin logic gets hardcore confused
            pinCollection.UpdateCollection(currentRoomId, state.ThePins);
        }

        /// <summary>
        /// A subscription exists exactly while the current room is among the available controllers;
        /// the handler only subscribes or unsubscribes on a change of that membership.
        /// </summary>
        private void OnAvailablePinControllersChanged(IEnumerable<string> availableControllerIds)
        {
            // Was=>Is => Dispose and change
            // Was!=>Is => Change
            // Was=>Is! => Change
            // Was!=>Is! => Do nothing
            
            var wasAvailable = controllerSubscription != null;
            var available = availableControllerIds.Contains(currentRoomId);
            if (wasAvailable == available)
            {
                return;
            }

            // The old subscription is dropped before subscribing again, so two state streams are
            // never active together.
            controllerSubscription?.Dispose();
            controllerSubscription = null;
            
            if (!available)
            {
                return;
            }
            
            controllerSubscription = pinsManager.GetStateFor(currentRoomId)
                                                .Subscribe(state =>
            {
                // Exceptions are logged here so a single bad update does not end the subscription.
                try
                {
                    UpdateViewModel(state);
                }
                catch (Exception err)
                {
                    Mvx.IoCProvider.Resolve<ILog>().With(nameof(PinsSelectionViewModel), 
                                                         "controllerSubscription")
                                                    .Write("Failed.", err);
                }
            });
        }

        #endregion Helpers

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller-list subscription is disposed first so it cannot create a new
                // state subscription during teardown.
                availableControllerSubscription.Dispose();

                controllerSubscription?.Dispose();
                controllerSubscription = null;

                pinCollection.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}
