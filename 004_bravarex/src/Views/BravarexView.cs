/*
 * Main activity hosting the tabbed content, the now-playing bar, the notification view and a
 * bottom navigation bar. The constructor resolves shared services and installs a new tabbed
 * presenter into the shared Android presenter, keeping the presenter it replaces. OnCreate
 * registers a view model for each tab root, wires the child views and restores the presenter's
 * state. It also keeps the checked navigation item in step with the active tab. Between OnStart
 * and OnStop, view model property changes drive the subtitle, the theme and the badge count.
 */
using System;
using Android;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Badge;
using bravarex.Common;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.ViewModels;
using bravarex.Extensions;
using bravarex.Navigation;
using bravarex.ViewUtil;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using CyreTro.Os.App;
using bravarex.Core;
using bravarex.Core.Settings;

namespace bravarex.Views
{
	[Activity(Label = "BravarexView", Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustPan)]
	public class BravarexView : MvxActivity<BravarexViewModel>, NavigationBarView.IOnItemSelectedListener, IPropertyChangedHelperHost
	{
		private readonly IViewModelRegistry viewModelRegistry;
		private readonly IBravarexAndroidPresenter androidPresenter;
		private readonly TabbedFragmentPresenter mainContentPresenter;
		private readonly PropertyChangedHelper mainPropertyChangedHandler;

		/// <summary>
		/// Presenter left by an earlier instance of this activity. OnCreate copies its state when
		/// no bundle is given, then disposes it.
		/// </summary>
		private ITabbedFragmentPresenter previousMainPresenter;
		private BottomNavigationView navigationView;
		private IDisposable tabChangeSubscription;

		#region Base class implementation

		public BravarexView()
		{
			mainPropertyChangedHandler = new PropertyChangedHelper(this);
			// Each handler runs when the view model raises its property, and all of them run at
			// once in OnStart.
			mainPropertyChangedHandler.PropertyChangeHandlers.Add("SelectedTab", UpdateOnSelectedTabChanged);
			mainPropertyChangedHandler.PropertyChangeHandlers.Add("CurrentRoomName", UpdatePageSubtitle);
			mainPropertyChangedHandler.PropertyChangeHandlers.Add("AppAppearancePreference", UpdateAppAppearance);
			mainPropertyChangedHandler.PropertyChangeHandlers.Add("MoreBadgeCount", UpdateMoreBadge);

			viewModelRegistry = Mvx.IoCProvider.Resolve<IViewModelRegistry>();
			androidPresenter = Mvx.IoCProvider.Resolve<IBravarexAndroidPresenter>();
			if (androidPresenter != null)
			{
				previousMainPresenter = androidPresenter.MainContentPresenter;
				mainContentPresenter = new TabbedFragmentPresenter("MainContent", Resource.Id.nav_host, FragmentFactory.kTabRootTags, viewModelRegistry, SupportFragmentManager);
                androidPresenter.FragmentManager = SupportFragmentManager;
				androidPresenter.MainContentPresenter = mainContentPresenter;
			}

		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Adds one view model per tab root tag, only when missing, so a recreated activity
			// reuses the registered ones. Tag i maps to its tab key by index, so both tables must
			// list tabs in the same order.
			for(int i=0; i< FragmentFactory.kTabRootTags.Length; i++)
			{
				var tag =  FragmentFactory.kTabRootTags[i];
				if(!viewModelRegistry.Contains(tag))
				{
					var viewModel = ViewModel.ViewModelForTab( TabHelpers.TabIndexToKeyLookup[i]);
					viewModelRegistry.AddViewModel(tag, viewModel);
				}
			}

			SetContentView(Resource.Layout.activity_bravarex2);

			var nowPlayingFragment = (bravarex.NowPlaying.NowPlayingBar)SupportFragmentManager.FindFragmentById(Resource.Id.playing_bar);
			nowPlayingFragment.ViewModel = ViewModel.NowPlayingViewModel;
			nowPlayingFragment.OpenFullscreenCommand = ViewModel.CommandShowNowPlayingFullscreen;

			var notificationFragment = (NotificationView)(SupportFragmentManager.FindFragmentById(Resource.Id.notification_view));
			Mvx.IoCProvider.Resolve<IBravarexAndroidPresenter>().NotificationPresenter = notificationFragment;
           
			navigationView = FindViewById<BottomNavigationView>(Resource.Id.navigation);
			navigationView.SetOnItemSelectedListener(this);

			var savedState = savedInstanceState;
			// With no saved bundle but an earlier presenter, that presenter's state is copied into
			// a new bundle so the new presenter resumes from it.
			if (savedState == null && previousMainPresenter != null)
			{
                var fakeState = new Bundle();
                previousMainPresenter.SaveInstanceState(fakeState);
                savedState = fakeState;
            }

			// Disposed only after its state has been captured above.
			previousMainPresenter?.Dispose();
			previousMainPresenter = null;

			mainContentPresenter.Init(savedState);
           
            // Checks the bottom navigation item matching each new active tab index. The
            // subscription is disposed in OnDestroy.
            tabChangeSubscription = mainContentPresenter.OnActiveTabIndexChanged.Subscribe((tab) =>
            {
                navigationView.Menu.GetItem(tab)?.SetChecked(true);
            });
            // Shows the view model's selected tab first, without animation, by mapping its key to
            // an index.
            mainContentPresenter.SwitchTabWithoutAnimation(TabHelpers.TabKeyToIndexLookup[ViewModel.SelectedTab]);

            SpotifyManager.SetSpotifyLinkHandler(new  SpotifyLinkHandlerAndroid(ApplicationContext));
        }

        public override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// Kick start core 'stuff'
			Mvx.IoCProvider.Resolve<INavigationManager>().KickStartCore();
		}

		protected override void OnDestroy()
		{
			// The tab subscription and the link handler set up in OnCreate are released here.
			tabChangeSubscription?.Dispose();

            mainContentPresenter.Deactivate();

			SpotifyManager.SetSpotifyLinkHandler(null);

			base.OnDestroy();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

            mainContentPresenter.SaveInstanceState(outState);
		}

		#endregion

		public bool OnNavigationItemSelected(IMenuItem item)
		{
			// Only menu ids in the tab lookup count. Returning true lets the navigation bar mark
			// the item checked; false leaves the selection unchanged.
			bool isTabSelection = TabHelpers.TabResourceIdToIndexLookup.TryGetValue(item.ItemId, out int index);

			if (isTabSelection)
			{
				ViewModel.CommandChangeTab.Execute(index);
			}

			return isTabSelection;
		}

		public override void OnBackPressed()
		{
			// Back presses are swallowed while a dialog is open.
			if(androidPresenter.IsDialogOpen)
			{
				return;
			}

			// The current fragment's back command gets the first chance. Only if it cannot run
			// does the activity's default back handling apply.
			if(mainContentPresenter.CanGoBack)
			{
				var currentFragment = mainContentPresenter.CurrentFragment as IBaseFragment;
				Do.Assert(currentFragment != null);
				if(currentFragment.CommandNavigateBack.ExecuteIfAble())
				{
					return;
				}
			}


			base.OnBackPressed();
		}

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Volume keys are consumed only when the matching command ran. Otherwise false is
            // returned without calling base.OnKeyDown.
            if (keyCode == Keycode.VolumeUp)
            {
                return ViewModel?.CommandPhysicalVolumeUpPressed?.ExecuteIfAble() == true;
            }
            else if(keyCode == Keycode.VolumeDown)
            {
                return ViewModel?.CommandPhysicalVolumeDownPressed?.ExecuteIfAble() == true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        #region IPropertyChangeHelperHost

        public bool HasView => true;

		public bool HasViewModel => ViewModel != null;

		#endregion

		protected override void OnStart()
		{
			base.OnStart();

			// Subscribed only while started. RaiseAllPropertiesChanged then applies the current
			// values, which covers changes made while stopped.
			ViewModel.PropertyChanged += mainPropertyChangedHandler.OnViewModelPropertyChanged;
			mainPropertyChangedHandler.RaiseAllPropertiesChanged();
		}

		protected override void OnStop()
		{
			base.OnStop();

			ViewModel.PropertyChanged -= mainPropertyChangedHandler.OnViewModelPropertyChanged;
		}

		#region Private methods

		void UpdateAppAppearance()
		{
			int nightMode;
			// Light maps to ModeNightNo, Dark to ModeNightYes, and any other value follows the
			// system.
			switch(ViewModel.AppAppearancePreference)
			{
                case EAppAppearancePreference.Light:
					nightMode = AppCompatDelegate.ModeNightNo;
					break;
				case EAppAppearancePreference.Dark:
					nightMode = AppCompatDelegate.ModeNightYes;
					break;
				default:
					nightMode = AppCompatDelegate.ModeNightFollowSystem;
					break;
			}

			// Set only when it differs, because setting the default night mode can recreate
			// started activities.
			if(AppCompatDelegate.DefaultNightMode != nightMode)
			{
				AppCompatDelegate.DefaultNightMode = nightMode;
			}
		}

		void UpdateMoreBadge()
		{
			var badgeCount = ViewModel.MoreBadgeCount;
			// A zero or negative count hides the badge, but the number is still written.
			var showBadge = badgeCount > 0;

			var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.navigation);
			var moreTabBadge = bottomNavigationView.GetOrCreateBadge(Resource.Id.tab_settings);
			moreTabBadge.Number = badgeCount;
			moreTabBadge.BadgeTextColor = ApplicationContext.GetARGBColour(Resource.Color.text_selected_checked);
			moreTabBadge.BackgroundColor = ApplicationContext.GetARGBColour(Resource.Color.primary);
			moreTabBadge.SetVisible(showBadge);
		}

		void UpdateOnSelectedTabChanged()
		{
			var pageSubtitle = FindViewById<TextView>(Resource.Id.sub_page_title);
			if (pageSubtitle != null)
			{
				// The room subtitle is hidden on the More tab and shown on every other tab.
				var isVisible = (ViewModel.SelectedTab != "More");
				pageSubtitle.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            }
		}

		void UpdatePageSubtitle()
		{
			var pageSubtitle = FindViewById<TextView>(Resource.Id.sub_page_title);
			if (pageSubtitle != null)
			{
				pageSubtitle.Text = ViewModel.CurrentRoomName;
				pageSubtitle.RequestLayout();
			}
		}

        #endregion
    }
}
