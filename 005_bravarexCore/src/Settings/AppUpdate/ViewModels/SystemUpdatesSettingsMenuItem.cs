/*
 * Settings menu entry that navigates to the device-updates page and shows a badge counting the
 * devices that have an update available. The constructor hands localized text and the navigation
 * command to the base and subscribes to the store. Dispose ends that subscription.
 */
using System;
using System.Reactive.Linq;

using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using Redux;

using bravarex.Core.Common;
using bravarex.Core.Navigation;
using CyreTro.Os.App;
using Core.Common.Configuration.DeviceUpdates.Store;

namespace bravarex.Core.Settings.AppUpdate.ViewModels
{
	internal class SystemUpdatesSettingsMenuItem : SettingsMenuItemBase
	{
		const string kLocalizationKey = "DeviceUpdate.PageTitle";
		const string kLocalizationComment = "System Updates";
		readonly IDisposable storeSubscription;

		public SystemUpdatesSettingsMenuItem(ILocalisedTextProvider textProvider
			, IStore<AppState> store
			, INavigationService navigationService)
			: base(textProvider.Text(kLocalizationKey, kLocalizationComment), ESettingsMenuItemType.Navigates, new MvxCommand(() => navigationService.NavigateInto("More", kDeviceUpdatesAddress)))
		{
			this.storeSubscription = CreateSystemUpdateWatcher(store);
		}

		private IDisposable CreateSystemUpdateWatcher(IStore<AppState> store)
		{
			// The recount runs only when the wrapped DeviceUpdates state differs from the last
			// one, judged by the wrapper's equality.
			return store.DistinctUntilChanged(state => new Utility.ReferenceWrapper<DeviceUpdateState>(state.DeviceUpdates))
				.Subscribe(state =>
				{
					try
					{
						// Every device is counted. For example, three devices with two reporting
						// an update give a badge of 2. If the loop throws, the error is logged and
						// the badge keeps its previous value.
						uint updateCount = 0;

						foreach (var device in state.DeviceUpdates.Devices.Values)
						{
							if (device.IsUpdateAvailable())
								updateCount++;
						}

						BadgeCount = updateCount;
					}
					catch (Exception e)
					{
						Mvx.IoCProvider.Resolve<ILog>().With(nameof(SystemUpdatesSettingsMenuItem), "ctr()").Write($"Subscribe error {e.Message}");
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

		const string kDeviceUpdatesAddress = "device-updates";
	}
}
