/*
 * Drives the main More settings page. The constructor builds the menu list once, then subscribes
 * to the store. Account state updates the login flag and email, and device update state appends
 * the recovery row when any device needs recovery. Commands open pages inside the More handler or
 * reset navigation roots, and Dispose releases both subscriptions and every listed menu item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.TorneLio.Store;
using Redux;
using Core.Common.Configuration.DeviceUpdates.Store;
using MvvmCross.ViewModels;
using MvvmCross;
using Core.Common;

namespace bravarex.Core.Settings.ViewModels
{
	using System.Reactive.Linq;
	using bravarex.Core.Account.Store;
	using bravarex.Core.Navigation;
	using bravarex.Core.Navigation.Store;
	using bravarex.Core.Presentation;
	using bravarex.Core.Settings.Application;
	using bravarex.Core.Settings.AppUpdate.ViewModels;
	using CyreTro.Os.App;
	using static bravarex.Core.Presentation.IPeldevioSidebarModalDelegate;

	public class SettingsViewModel
    : BravarexViewModelBase<DefaultViewModelParams>
    , ISettingsViewModel
		, IPeldevioSidebarModalDelegate
	{
    private readonly IDisposable linnAccountStoreSubscription;
		
		private readonly IDisposable recoverableDevicesSubscription;
    private readonly FeatureToggles featureToggles;
    
    /// <summary>
    /// Mutable backing list: Sections hands out copies of it, and the recovery subscription appends
    /// to it.
    /// </summary>
    private readonly IList<SettingsMenuItemBase> menuItems;
    /// <summary>
    /// Created unconditionally in ConstructMenuItems so the subscription can add it later even if
    /// it was not listed at construction.
    /// </summary>
    private DeviceRecoverySettingsMenuItem deviceRecoveryVm;

    // Privates
    private bool loggedIn;
    private string fullname;
    private string email;

    public SettingsViewModel(FeatureToggles featureToggles = null)
    : base(null, null, null, null, null)
    {
      this.PageTitle = this.textProvider.Text("TabBar.More", "More");
      this.featureToggles = featureToggles ?? FeatureToggles.Current;

      // Initialise Observable Values
      this.loggedIn = false;
      this.fullname = string.Empty;
      this.email    = string.Empty;
      
      // The menu must exist before the subscriptions below, because the recovery callback reads
      // Sections and appends to menuItems.
      this.menuItems = this.ConstructMenuItems();

      // Only an account sub-state that differs from the previous one, as judged by the wrapper's
      // equality, reaches Update; exceptions are logged and kept inside the callback.
      this.linnAccountStoreSubscription = this.store
        .DistinctUntilChanged(state => new Utility.ReferenceWrapper<LinnAccountState>(state.Account.LinnAccount))
        .Subscribe((state) =>
        {
          try
          {
            this.Update(state.Account.LinnAccount);
          }
          catch(Exception e)
          {
            Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(SettingsViewModel), "ctr()").Write("Subscribe error {0}", e.Message);
          }
        });
			
			this.recoverableDevicesSubscription = this.store
				.Select((state) => state.DeviceUpdates)
				.DistinctUntilChanged()
				.Subscribe(
					(deviceUpdates) =>
					{
						try
            {
							var devicesNeedingRecovery = deviceUpdates
								.Devices
								.Any(device => device.Value.NeedsRecovery());

							// The row is appended at most once: Contains checks the current list,
							// so later emissions do nothing, and nothing here removes the row once
							// devices no longer need recovery. RaisePropertyChanged is needed
							// because Sections is computed and has no setter of its own.
							if (devicesNeedingRecovery
                && this.deviceRecoveryVm != null
                && !Sections.Contains(this.deviceRecoveryVm))
              {
                this.menuItems.Add(this.deviceRecoveryVm);
								this.RaisePropertyChanged(nameof(Sections));
							}
            }
            catch(Exception e)
            {
              Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(SettingsViewModel), "ctr()").Write("Subscribe error {0}", e.Message);
            }
					});

      this.CommandAccount = new MvxCommand(
        () =>
        {
          // Signed-in users go to the account page; others get the auth route with
          // from-main-view=true, which HandleAuthRoute turns into a modal presentation.
          if (this.loggedIn)
          {
            this.NavigationService.NavigateInto("More", "account");
          }
          else
          {            
            this.NavigationService.NavigateInto("More", "auth?from-main-view=true");
          }
        });

      // Selecting a row runs that row's own command, so each menu item decides its own navigation.
      this.CommandSelect = new MvxCommand<ISettingsMenuItem>((setting) => setting.Command.Execute());

      this.CommandOnRequestToClose = new MvxCommand(() =>
        this.NavigationService.NavigateRoot(this.SourceHandler));

      // Unlike close, this also opens the Rooms root after resetting the source handler, all in
      // one multi-navigation.
      this.CommandOnLeftSidePressed = new MvxCommand(() =>
      {
        this.NavigationService.StartMultiNavigation()
          .NavigateRoot(this.SourceHandler)
          .NavigateInto("Rooms", "root")
          .Complete();
      }); 
    }      
    
    
    public string PageSubtitle =>
      string.Empty;

    protected override bool SubscribeToRoomChanges => false;

    public override void OnInitialized()
    {
    }
    
    /// <summary>
    /// Returns a new list on each read, so bindings cannot change menuItems and every change must
    /// be announced with RaisePropertyChanged.
    /// </summary>
    public IReadOnlyList<ISettingsMenuItem> Sections 
      => this.menuItems.ToList();
    
    public bool IsLoggedIn
    {
      get => this.loggedIn;
      private set => this.SetProperty(ref this.loggedIn, value);
    }

    public string Fullname
    {
      get => this.fullname;
      private set => this.SetProperty(ref this.fullname, value);
    }

    public string Email
    {
      get => this.email;
      private set => this.SetProperty(ref this.email, value);
    }

    public IMvxCommand CommandAccount { get; private set; }
    public IMvxCommand CommandOnboarding { get; private set; }

    public IMvxCommand<ISettingsMenuItem> CommandSelect { get; private set; }
    public IMvxCommand CommandOnRequestToClose { get; }
    public IMvxCommand CommandOnLeftSidePressed { get; }
    public IMvxCommand CommandOnRightSidePressed { get; }


    /// <summary>
    /// A user counts as logged in whenever the access token is non-null and non-empty; the email is
    /// copied as is. Both properties go through SetProperty, so bindings are notified.
    /// </summary>
    private void Update(bravarex.Core.Account.Store.LinnAccountState accountState)
      => (this.IsLoggedIn, this.Email)
      = (!string.IsNullOrEmpty(accountState.AccessToken)
      , accountState.Email);
    

    /// <summary>
    /// Row order here is the order of Sections: application, contact, privacy, app update, system
    /// updates, news, about, then product registration when the feature toggle is on, and the
    /// recovery row only if some device already requires recovery.
    /// </summary>
    private IList<SettingsMenuItemBase> ConstructMenuItems()
    {
      var menuItems = new List<SettingsMenuItemBase>();

      menuItems.Add(new BasicSettingsMenuItem(
        this.textProvider.Text("Settings.Application.Settings", "Application Settings")
        , new MvxCommand(() => this.NavigationService.NavigateInto("More", "application"))));

      menuItems.Add(new BasicSettingsMenuItem(
        this.textProvider.Text("Settings.Contact.Linn", "Contact Brightwave")
        , new MvxCommand(() =>
        {
          // Clears any message prefix left in the store before the contact page opens.
          this.store.Dispatch(new TorneLioSetMessagePrefix(prefix: string.Empty));
          this.NavigationService.NavigateInto("More", "tornelio");
        })));

      menuItems.Add(new BasicSettingsMenuItem(
          this.textProvider.Text("Settings.Privacy.Settings", "Privacy Settings")
        , new MvxCommand(() => this.NavigationService.NavigateInto("More", "privacy"))));

      menuItems.Add(new AppUpdateSettingsMenuItem(this.textProvider, this.store, this.NavigationService));
      menuItems.Add(new SystemUpdatesSettingsMenuItem(this.textProvider, this.store, this.NavigationService));
      menuItems.Add(new Newsfeed.ViewModels.NewsSettingsMenuItem(this.textProvider, this.store, this.NavigationService));
      menuItems.Add(new BasicSettingsMenuItem(
          this.textProvider.Text("Settings.About", "About")
        , new MvxCommand(() => this.NavigationService.NavigateInto("More", "about"))));

      if (FeatureToggles.Current.ProductRegistrationEnabled)
      {
        menuItems.Add(new BasicSettingsMenuItem(
            "Register Your Products"
            , new MvxCommand(() => this.NavigationService.NavigateInto("More", "productRegistration"))));
      }
      
      
      
      this.deviceRecoveryVm = new DeviceRecoverySettingsMenuItem(this.textProvider, this.store, this.NavigationService);
      
      if (this.store.GetState().DeviceUpdates.GetDevicesRequiringRecovery().Any())
      {
        menuItems.Add(this.deviceRecoveryVm);
      }

      return menuItems;
    }
    

    /// <summary>
    /// The subscriptions are disposed first, so no callback appends to menuItems while the items
    /// are being disposed; the base runs last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.linnAccountStoreSubscription.Dispose();
				this.recoverableDevicesSubscription.Dispose();
				
				foreach(var subVm in this.menuItems)
				{
					subVm.Dispose();
				}
      }

      base.Dispose(disposing);
    }
  }
}
