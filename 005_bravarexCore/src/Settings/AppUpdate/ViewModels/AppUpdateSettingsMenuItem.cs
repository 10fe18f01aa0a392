/*
 * Settings menu entry that opens the app-update page and shows a badge of 1 while the store
 * reports an update, and 0 otherwise. The constructor passes localized text and a navigation
 * command to the base, then subscribes to the store. Dispose releases that subscription before the
 * base cleanup.
 */
using System;
using System.Reactive.Linq;

using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using Redux;

using bravarex.Core.Navigation;
using bravarex.Core.Settings.AppUpdate.Store;
using CyreTro.Os.App;

namespace bravarex.Core.Settings.AppUpdate.ViewModels
{
	internal class AppUpdateSettingsMenuItem : SettingsMenuItemBase
	{
		const string kLocalizationKey = "Settings.Software.Updates";
		const string kLocalizationComment = "App Updates";
		readonly IDisposable storeSubscription;

		public AppUpdateSettingsMenuItem(ILocalisedTextProvider textProvider
			, IStore<AppState> store
			, INavigationService navigationService)
			: base(textProvider.Text(kLocalizationKey, kLocalizationComment), ESettingsMenuItemType.Navigates, new MvxCommand(() => navigationService.NavigateInto("More", "appupdate")))
		{
			storeSubscription = CreateAppUpdateWatcher(store);
		}

		private IDisposable CreateAppUpdateWatcher(IStore<AppState> store)
		{
			// Only changes of the Available flag reach the handler. For example, the sequence
			// true, true, false sets the badge to 1 and then to 0. Exceptions are logged and
			// swallowed, so the subscription keeps running.
			return store
				.Select(state => state.Settings.AppUpdate.Available)
				.DistinctUntilChanged()
				.Subscribe(isUpdateAvailable =>
				{
					try
					{
						BadgeCount = isUpdateAvailable ? 1u : 0;
					}
					catch (Exception e)
					{
						Mvx.IoCProvider.Resolve<ILog>().With(nameof(AppUpdateSettingsMenuItem), "ctr()").Write($"Subscribe error {e.Message}");
					}
				});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				storeSubscription.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
