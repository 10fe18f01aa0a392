/*
 * Base for view models that take a navigation parameter object, taking each dependency from the
 * constructor or, when it is omitted, from the MvvmCross IoC container. The constructor builds the
 * back, rooms-tab and physical volume commands and subscribes to the current room's id and,
 * optionally, its name. Prepare stores the parameters and then calls the derived OnInitialized, so
 * route data is readable only from that point. The volume commands dispatch increment or decrement
 * actions to the Redux store for the tracked room, and Dispose releases the subscriptions.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App;
using bravarex.Core.Navigation;
using Redux;
using System;
using bravarex.Core.SelectedRoom.Store;
using System.Reactive.Linq;

namespace bravarex.Core.Common.ViewModels
{
    // Every View model should derive from this base class so that it gets some common functionality and enof sure platform
    // view models always compile
    public abstract class BravarexViewModelBase<TParams> : MvxViewModel<TParams>, IBravarexViewModel
        where TParams : class, IBravarexViewModelParams
    {
        /// <summary>
        /// Null when SubscribeToRoomChanges returns false, which is why Dispose uses a
        /// null-conditional call here.
        /// </summary>
        private readonly IDisposable subtitleSubscription;
        private readonly IDisposable currentRoomIdSubscription;

        protected readonly ILog log;
        protected readonly IStore<AppState> store;
        protected readonly ILocalisedTextProvider textProvider;

        private string pageTitle;
        private string pageSubtitle;
        /// <summary>
        /// Last id pushed by the room provider; may stay null or empty, in which case volume
        /// actions fall back to the store's current room.
        /// </summary>
        private string currentRoomId;
        private string currentRoomName;

        // Everything is done in OnInitialized() rather than in the constructor, since the constructor
        // fires a bit early in the lifecycle and there are occasions where this base class doesn't do its
        // job when it fires
        public abstract void OnInitialized();

        protected BravarexViewModelBase(
            ILog? log = null,
            IStore<AppState>? store = null,
            ILocalisedTextProvider? textProvider = null,
            INavigationService? navService = null,
            ICurrentRoomDetailProvider? currentRoomDetailProvider = null)
        {
	        this.log = log ?? MvvmCross.Mvx.IoCProvider.Resolve<ILog>();
	        this.store = store ?? MvvmCross.Mvx.IoCProvider.Resolve<IStore<AppState>>();
	        this.textProvider = textProvider ?? MvvmCross.Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

	        NavigationService = navService ?? MvvmCross.Mvx.IoCProvider.Resolve<INavigationService>();
            var currentRoom = currentRoomDetailProvider ?? MvvmCross.Mvx.IoCProvider.Resolve<ICurrentRoomDetailProvider>();

            // Back navigation reads SourceHandler and RouteSegment when the command runs, so it
            // depends on Prepare having set Parameters first.
            CommandNavigateBack = new MvxCommand(() => NavigationService.NavigateBack(SourceHandler, RouteSegment));
	        CommandOpenRoomsTab = new MvxCommand(() => NavigationService.StartMultiNavigation().NavigateRoot("Rooms").ChangeAppTab("Rooms").Complete());
	        // Both volume commands share CanAdjustVolume as their can-execute check.
	        CommandPhysicalVolumeUpPressed = new MvxCommand(DoIncreaseVolume, CanAdjustVolume);
	        CommandPhysicalVolumeDownPressed = new MvxCommand(DoDecreaseVolume, CanAdjustVolume);

            this.currentRoomIdSubscription = currentRoom.CurrentRoomId.Subscribe((id) => {
                currentRoomId = id;
            });

            // This virtual call runs before any derived constructor body, so an override must not
            // rely on fields that the derived constructor sets.
            if (this.SubscribeToRoomChanges) {
				this.subtitleSubscription = currentRoom.CurrentRoomName.Subscribe((name) => {
					this.CurrentRoomName = name;
				});
			}
        }

        protected virtual void OnRoomNameChanged(string roomName) {
        }

        protected virtual bool SubscribeToRoomChanges
		{
			get
			{
                return true;
			}
		}

        public string PageTitle
        {
            get => pageTitle;
            protected set => SetProperty(ref pageTitle, value);
        }

        public string PageSubtitle
        {
            get => pageSubtitle;
            protected set => SetProperty(ref pageSubtitle, value);
        }
        
        public string CurrentRoomName
        {
            get => currentRoomName;
            protected set => SetProperty(ref currentRoomName, value);
        }

        public string SourceHandler => Parameters.SourceHandler;

        public string RouteSegment => Parameters.RouteSegment;

        /// <summary>
        /// Stays null until Prepare runs, so SourceHandler and RouteSegment throw if read earlier.
        /// </summary>
        protected TParams Parameters { get; private set; } = null!;

        public IMvxCommand CommandNavigateBack { get; }
        public IMvxCommand CommandOpenRoomsTab { get; }
        public IMvxCommand CommandPhysicalVolumeUpPressed { get; }
        public IMvxCommand CommandPhysicalVolumeDownPressed { get; }
        public INavigationService NavigationService { get; }

        public override void Prepare(TParams parameter)
        {
            Parameters = parameter;
            // Parameters is assigned first so OnInitialized overrides can already use the route
            // properties.
            OnInitialized();
        }

        private void DoIncreaseVolume()
        {
	        // Checked again at execution because the store state may have changed since the
	        // command's can-execute result was read.
	        if (CanAdjustVolume())
	        {
                // For example, with currentRoomId empty the action targets
                // state.House.CurrentRoom; with an id such as "kitchen" it targets that id.
                var targetRoomId = !string.IsNullOrEmpty(currentRoomId) ? currentRoomId : store.GetState().House.CurrentRoom;
		        store.Dispatch(new SelectedRoomMasterVolumeInc(targetRoomId));
	        }
        }
        
        private void DoDecreaseVolume()
        {
	        if (CanAdjustVolume())
	        {
		        var targetRoomId = !string.IsNullOrEmpty(currentRoomId) ? currentRoomId : store.GetState().House.CurrentRoom;
                store.Dispatch(new SelectedRoomMasterVolumeDec(targetRoomId));
	        }
        }
        
        private bool CanAdjustVolume()
        {
	        var state = this.store.GetState();
	        var roomIsSelected = state.House.GetCurrentHouseState().SelectedRoomIsAvailable;
	        // Both the settings flag and an available selected room are required; either being
	        // false disables the volume buttons.
	        return state.Settings.PhysicalVolumeButtonsControlDSMVolume && roomIsSelected;
        }

        #region IDisposable Support
        public void Dispose()
        {
	        Dispose(true);
	        GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
	        if (disposing)
	        {
		        subtitleSubscription?.Dispose();
                currentRoomIdSubscription.Dispose();
	        }
        }
        #endregion
    }
}
