/*
 * View model for the software-updates menu. It exposes whether app updates and device updates
 * exist, plus a command to open each page. Two store subscriptions feed the flags, and Dispose
 * ends both before the base cleanup.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using MvvmCross.Commands;


using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.SoftwareUpdates.ViewModels;

namespace bravarex.Core.Settings.SoftwareUpdates.ViewModels
{
	internal class SoftwareUpdateMenuViewModel : MoreViewModelBase<DefaultViewModelParams>, ISoftwareUpdateMenuViewModel
	{
		readonly IDisposable appUpdateWatcher;
		readonly IDisposable deviceUpdateWatcher;

		public SoftwareUpdateMenuViewModel(
		)
			: base()
		{
			// Only transitions of the app Available flag reach UpdateHasAppUpdates.
			this.appUpdateWatcher = store.Select(state => state.Settings.AppUpdate.Available)
					.DistinctUntilChanged()
					.Subscribe(UpdateHasAppUpdates);

			// Emits the number of devices with an update each time that number changes. For
			// example, the counts 0, 2 and 3 each arrive, and UpdateHasDeviceUpdates turns them
			// into false, true and true.
			this.deviceUpdateWatcher = store.Select(state =>
					state.DeviceUpdates.Devices
					.Where(x => x.Value.IsUpdateAvailable())
					.Count()
				)
				.DistinctUntilChanged()
				.Subscribe(UpdateHasDeviceUpdates);

			// Both commands navigate relative to this view model's SourceHandler. They use the
			// same addresses as the standalone app-update and system-update menu items.
			CommandShowAppUpdates = new MvxCommand(() => NavigationService.NavigateInto(this.SourceHandler, kAppUpdateAddress));
			CommandShowDeviceUpdates = new MvxCommand(() => NavigationService.NavigateInto(this.SourceHandler, kDeviceUpdatesAddress));
		}

		public override void OnInitialized()
		{
		}

		public bool HasAppUpdates
		{
			get => hasAppUpdates;
			private set { SetProperty(ref hasAppUpdates, value); }
		}
		bool hasAppUpdates;

		public bool HasDeviceUpdates
		{
			get => hasDeviceUpdates;
			private set { SetProperty(ref hasDeviceUpdates, value); }
		}
		bool hasDeviceUpdates;

		public IMvxCommand CommandShowAppUpdates { get; }
		public IMvxCommand CommandShowDeviceUpdates { get; }

		void UpdateHasAppUpdates(bool hasAppUpdate) { HasAppUpdates = hasAppUpdate; }

		void UpdateHasDeviceUpdates(int deviceUpdateCount) { HasDeviceUpdates = deviceUpdateCount > 0; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				appUpdateWatcher.Dispose();
				deviceUpdateWatcher.Dispose();
			}

			base.Dispose(disposing);
		}

		const string kAppUpdateAddress = "appupdate";
		const string kDeviceUpdatesAddress = "device-updates";
	}
}
