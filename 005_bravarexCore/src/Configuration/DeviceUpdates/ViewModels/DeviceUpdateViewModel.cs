/*
 * Shows the devices that have, or recently had, a firmware update as an ordered list of per-device
 * view models that follows a reactive store. Two store subscriptions drive it. One rebuilds list
 * membership, order and the banner flags whenever the device-update slice changes. The other
 * counts the devices that are updating, which sets the Update All label and when the commands can
 * run. List changes come from diffing snapshots of the current and wanted rows, then are applied
 * as removals, insertions and moves, with a MAC-keyed dictionary holding the same view models as
 * the list. The update commands start no work themselves; they navigate to a privacy route that
 * carries the chosen MAC addresses.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Support;
using teldaBex.DeviceUpdates;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
	public class DeviceUpdateViewModel : BravarexViewModelBase<IBravarexViewModelParams>, IDeviceUpdateViewModel
	{
		private readonly IDisposable storeSubscription;
		private readonly CancellationTokenSource tokenSource;
		private readonly IDisposable updatingDeviceCountWatcher;

		private readonly DeviceWithAnUpdateInfoComparer deviceInfoComparer;
		private readonly ObservableCollection<IUpdatableDeviceViewModel> deviceList;
		/// <summary>
		/// Holds the same view models as deviceList, keyed by MAC address; insertions, subtractions
		/// and Dispose change both together, and the handlers index this dictionary directly.
		/// </summary>
		private readonly Dictionary<string, UpdatableDeviceViewModel> deviceViewModelLookup;

		private bool hasDevices;
		private string updateAllText;
		private bool hasDevicesToShow;
		private bool hasLegacyDevices;
		/// <summary>
		/// Starts at -1 so the first count from the store, even 0, counts as a change and sets the
		/// Update All text.
		/// </summary>
		private int updatingDeviceCount = -1;
		private bool onlyHasLegacyDevices;
		private bool hasFlaggedDavaarDevices;
		/// <summary>
		/// True when every shown row finished successfully with no newer update, which keeps Update
		/// All disabled.
		/// </summary>
		private bool onlyShowingSuccessfulUpdates;

		public DeviceUpdateViewModel() : base(null)
		{
			deviceList = new ObservableCollection<IUpdatableDeviceViewModel>();
			deviceViewModelLookup = new Dictionary<string, UpdatableDeviceViewModel>();

			tokenSource = new CancellationTokenSource();
			deviceInfoComparer = new DeviceWithAnUpdateInfoComparer();

			CommandCloseOpenActions = new MvxCommand(() =>
			{
				NavigationService.ClearOpenActions(SourceHandler);
			});
			// Example: with 3 listed devices and 3 updating, 3 < 3 fails and Update All is
			// disabled.
			CommandUpdateAll = new MvxCommand(UpdateAllDevices,
				() => HasDevicesToShow && UpdatingDeviceCount < deviceList.Count && !onlyShowingSuccessfulUpdates);
			// Only rows whose state says an update is available can be updated one at a time.
			CommandUpdateDevice = new MvxCommand<IUpdatableDeviceViewModel>(deviceVm => UpdateDevice(deviceVm),
				deviceVm =>
					deviceVm.ViewModelState == EUpdatableDeviceViewModelState.CombinedUpdateAvailable ||
					deviceVm.ViewModelState == EUpdatableDeviceViewModelState.ExaktUpdateAvailable ||
					deviceVm.ViewModelState == EUpdatableDeviceViewModelState.FirmwareUpdateAvailable
			);

			// DistinctUntilChanged skips a rebuild when the emitted device-update state equals the
			// previous one.
			storeSubscription = store
				.Select(state => state.DeviceUpdates)
				.DistinctUntilChanged()
				.Subscribe(UpdateViewModel);
			// Emits only when the number of devices in the Updating state changes.
			updatingDeviceCountWatcher = store.Select(state => state.DeviceUpdates.Devices.Values.Count(x=>x.UpdateWorkerStatus==EUpdateWorkerStatus.Updating))
				.DistinctUntilChanged()
				.Subscribe(SetNewUpdatingDeviceCount);

			PageTitle = textProvider.Text("DeviceUpdates.PageTitle", "System Updates");
		}

		protected override bool SubscribeToRoomChanges => false;

		public bool HasDevices
		{
			get => hasDevices;
			private set => SetProperty(ref hasDevices, value);
		}

		public bool HasDevicesToShow
		{
			get => hasDevicesToShow;
			private set
			{
				if (SetProperty(ref hasDevicesToShow, value))
				{
					CommandUpdateAll.RaiseCanExecuteChanged();
				}
			}
		}

		public bool OnlyHasLegacyDevices
		{
			get => onlyHasLegacyDevices;
			private set => SetProperty(ref onlyHasLegacyDevices, value);
		}

		/// <summary>
		/// Both flags are plain fields set in UpdateViewModel, so change notifications for these
		/// derived properties are raised there by hand.
		/// </summary>
		public bool MustUseKonfig => hasFlaggedDavaarDevices || onlyHasLegacyDevices;
		public bool ShouldShowKonfigFootnote => hasLegacyDevices && !MustUseKonfig;

		public ObservableCollection<IUpdatableDeviceViewModel> DeviceList => deviceList;

		public string CommandUpdateAllText
		{
			get => updateAllText;
			private set => SetProperty(ref updateAllText, value);
		}

		internal int UpdatingDeviceCount
		{
			get => updatingDeviceCount;
			private set
			{
				// SetProperty returns true only on a real change, so the label and command states
				// are refreshed once per new count.
				if (SetProperty(ref updatingDeviceCount, value))
				{
					var text = value == 0 ? textProvider.Text("DeviceUpdates.UpdateAll.Normal", "Update All")
											: textProvider.Text("DeviceUpdates.UpdateAll.Busy", "Updating...");

					CommandUpdateAllText = text;
					CommandUpdateAll?.RaiseCanExecuteChanged();
					CommandUpdateDevice?.RaiseCanExecuteChanged();
				}
			}
		}

		public IMvxCommand CommandCloseOpenActions { get; }
		public IMvxCommand CommandUpdateAll { get; }
		public IMvxCommand<IUpdatableDeviceViewModel> CommandUpdateDevice { get; }

		public override void OnInitialized()
		{
		}

		/// <summary>
		/// Runs on the main thread because it changes the bound collection; exceptions that reach
		/// this method are logged rather than passed back into the Rx pipeline.
		/// </summary>
		private void UpdateViewModel(DeviceUpdateState state)
		{
			try
			{
				InvokeOnMainThread(() =>
				{
					var orderedNameComparer = StringComparer.Ordinal;

					// Snapshot of the rows shown now, in the same room-name order as the wanted
					// rows, so the diff compares like with like.
					var existingDevices = deviceList
						.OrderBy(x => x.RoomName, orderedNameComparer)
						.Select(vm => new DeviceWithUpdateInfo(
							vm.MacAddress,
							vm.ProductId,
							vm.RoomName,
							vm.WorkerStatus,
							vm.CheckStatus))
						.ToList();

					// A device needs a room name and either a pending or running update, or an
					// earlier attempt it is still tracking, to be shown.
					var newDevices = state.Devices
						.Where(x => HasRoomName(x.Value) && 
							(DoesStateSuggestAvailableUpdate(x.Value) || DoesStateSuggestUpdateHasBeenAttempted(x.Key, x.Value)))
						.OrderBy(x => x.Value.ProductInformation.RoomName, orderedNameComparer)
						.Select(x => new DeviceWithUpdateInfo(
							x.Key,
							x.Value.ProductInformation.ProductId,
							x.Value.ProductInformation.RoomName,
							x.Value.UpdateWorkerStatus,
							x.Value.UpdateCheckStatus))
						.ToList();

					// HasDevices counts devices that are updating even when they are not
					// available.
					HasDevices = state.Devices.Where(d => (d.Value.IsAvailable || d.Value.UpdateWorkerStatus == EUpdateWorkerStatus.Updating)).Count() > 0;

					HasDevicesToShow = newDevices.Count > 0;
					// A legacy device is available, cannot be updated here, and has a room name
					// that differs from its MAC key.
					var legacyDevices = state.Devices.Where(d => d.Value.IsAvailable && !d.Value.SupportsUpdating && d.Value.ProductInformation != null && d.Value.ProductInformation.RoomName != d.Key);

					hasLegacyDevices = legacyDevices.Any();
					// Only true when every device in the state is legacy.
					OnlyHasLegacyDevices = hasLegacyDevices && legacyDevices.Count() == state.Devices.Count();

					// If any device is between 4.50 (inclusive) and 4.80, we consider the devices flagged
					hasFlaggedDavaarDevices = state.Devices.Any(d =>
					{
						if (!Version.TryParse(d.Value.ProductInformation?.CurrentFirmwareVersion, out var deviceFirmwareVersion))
						{
							log.Write("Failed to parse firmware version for device with udn: " + d.Value.ProductInformation?.Udn);
							return false;
						}

						var weDOWNGRADESource = new Version(4, 80, 0);
						var FORCEDWeDOWNGRADE = new Version(4, 50, 0);

						// Example: firmware "4.60.1" falls in [4.50.0, 4.80.0) and flags the set;
						// "4.80.0" does not. An unparsable or missing version counts as not
						// flagged.
						return deviceFirmwareVersion >= FORCEDWeDOWNGRADE && deviceFirmwareVersion < weDOWNGRADESource;
					});
					RaisePropertyChanged(() => MustUseKonfig);
					RaisePropertyChanged(() => ShouldShowKonfigFootnote);

					// Rows match on MAC (case-insensitive) plus room name, so a renamed room
					// counts as a removal and an insertion, which gives a fresh view model.
					var changes = new CollectionChangeDetector<DeviceWithUpdateInfo>(existingDevices, newDevices, deviceInfoComparer);

					// Removals go first, then insertions, then moves, and each step works on the
					// list the step before left.
					HandleSubtractions(changes.Subtractions);
					HandleInsertions(changes.Insertions);
					HandleReorders(changes.Reordering);

					// All on an empty list returns true, so with no rows Update All stays
					// disabled.
					onlyShowingSuccessfulUpdates = newDevices.All(d =>
						d.WorkerStatus == EUpdateWorkerStatus.Success
						&& d.CheckStatus != EUpdateCheckStatus.UpdateAvailable);
					CommandUpdateAll.RaiseCanExecuteChanged();
				});
			}
			catch (Exception ex)
			{
				log.With(nameof(DeviceUpdateViewModel), nameof(UpdateViewModel)).Write("Store subscription failed.", ex);
			}
		}
		private void SetNewUpdatingDeviceCount(int newUpdatingDeviceCount)
		{
			try
			{
				UpdatingDeviceCount = newUpdatingDeviceCount;
			}
			catch (Exception ex)
			{
				log.With(nameof(DeviceUpdateViewModel), nameof(SetNewUpdatingDeviceCount)).Write("Store subscription failed.", ex);
			}
		}

		private static bool HasRoomName(DeviceState deviceState)
		{
			return deviceState.ProductInformation != null && !string.IsNullOrEmpty(deviceState.ProductInformation.RoomName);
		}

		/// <summary>
		/// Any worker state other than Idle or Success (for example Failed or Timeout) keeps the
		/// device listed, as does an available, updatable device that has an update.
		/// </summary>
		private static bool DoesStateSuggestAvailableUpdate(DeviceState deviceState)
		{
			var isAvailable = deviceState.IsAvailable;
			var supportsUpdating = deviceState.SupportsUpdating;
			var updateAvailable = deviceState.UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable;

			return deviceState.UpdateWorkerStatus != EUpdateWorkerStatus.Idle
				   && deviceState.UpdateWorkerStatus != EUpdateWorkerStatus.Success
				   || isAvailable && supportsUpdating && updateAvailable;
		}

		/// <summary>
		/// Only devices that already have a view model qualify: a listed device stays after
		/// Success, and Failed or Timeout also keep it.
		/// </summary>
		private bool DoesStateSuggestUpdateHasBeenAttempted(string macAddress, DeviceState deviceState)
		{
			if (deviceViewModelLookup.ContainsKey(macAddress))
			{
				var updateHasNotSucceeded = !deviceList.Contains(deviceViewModelLookup[macAddress]) ||
											deviceState.UpdateWorkerStatus != EUpdateWorkerStatus.Success;
				return !updateHasNotSucceeded
					   || deviceState.UpdateWorkerStatus == EUpdateWorkerStatus.Failed
					   || deviceState.UpdateWorkerStatus == EUpdateWorkerStatus.Timeout;
			}

			return false;
		}

		private void HandleSubtractions(IEnumerable<CollectionChangeDetector<DeviceWithUpdateInfo>.Modification> subtractions)
		{
			foreach (var modification in subtractions)
			{
				foreach (var deviceInfo in modification.Modified)
				{
					var macAddress = deviceInfo.MacAddress;
					// A MAC missing from the lookup throws here.
					var vm = deviceViewModelLookup[macAddress];
					deviceViewModelLookup.Remove(macAddress);
					deviceList.Remove(vm);
					vm.Dispose();
				}
			}
		}

		/// <summary>
		/// Each insertion run goes in one after another from its target start, e.g. two devices at
		/// start 3 land at 3 and 4.
		/// </summary>
		private void HandleInsertions(IEnumerable<CollectionChangeDetector<DeviceWithUpdateInfo>.Modification> insertions)
		{
			foreach (var modification in insertions)
			{
				var offset = 0;
				var index = modification.To.Value.Start;
				foreach (var deviceInfo in modification.Modified)
				{
					var macAddress = deviceInfo.MacAddress;
					var productId = deviceInfo.ProductId;
					var vm = new UpdatableDeviceViewModel(macAddress, productId, store, log,
						OnUpdatableDeviceViewModelStateChanged, this);

					deviceViewModelLookup.Add(macAddress, vm);
					var insertIndex = index + offset;
					deviceList.Insert(insertIndex, vm);
					offset++;
				}
			}
		}

		/// <summary>
		/// Moves each device in a run to start plus its position in the run, looked up through the
		/// MAC dictionary.
		/// </summary>
		private void HandleReorders(IEnumerable<CollectionChangeDetector<DeviceWithUpdateInfo>.Modification> reorderings)
		{
			foreach (var modification in reorderings)
			{
				var offset = 0;
				var index = modification.To.Value.Start;
				foreach (var deviceInfo in modification.Modified)
				{
					var macAddress = deviceInfo.MacAddress;
					var modificationIndex = deviceViewModelLookup[macAddress];
					var oldIndex = deviceList.IndexOf(modificationIndex);
					var newIndex = index + offset;
					deviceList.Move(oldIndex, newIndex);
					offset++;
				}
			}
		}

		/// <summary>
		/// The first check skips a main-thread hop for unknown MACs; the entry is checked again
		/// inside because it may be removed before the callback runs.
		/// </summary>
		private void OnUpdatableDeviceViewModelStateChanged(string macAddress)
		{
			if (!deviceViewModelLookup.ContainsKey(macAddress))
			{
				return;
			}

			InvokeOnMainThread(() =>
			{
				if (deviceViewModelLookup.TryGetValue(macAddress, out var vm))
				{
					// Assigning the same item raises a Replace change, so bound views redraw the
					// row.
					var index = deviceList.IndexOf(vm);
					if (index != -1)
					{
						// Manually trigger the update
						deviceList[index] = vm;
					}
				}
			});
		}

		private void UpdateDevice(IUpdatableDeviceViewModel deviceVM)
		{
			UpdateDevices(new List<string> { deviceVM.MacAddress });
		}

		private void UpdateAllDevices()
		{
			// Sends every tracked device, not only those with an available update.
			var macAddressees = new List<string>(deviceViewModelLookup.Count);
			foreach (var macAddress in deviceViewModelLookup.Keys)
			{
				macAddressees.Add(macAddress);
			}

			UpdateDevices(macAddressees);
		}

		/// <summary>
		/// Example: MACs "A" and "B" navigate to "devices-updates-privacy?devicesToUpdate=A,B".
		/// </summary>
		private void UpdateDevices(IReadOnlyList<string> devicesToUpdate)
		{
			var commaSeparated = string.Join(',', devicesToUpdate);
			NavigationService.NavigateInto(SourceHandler, $"devices-updates-privacy?devicesToUpdate={commaSeparated}");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Subscriptions go first so that no store callback changes the collections while
				// they are cleared.
				storeSubscription.Dispose();
				updatingDeviceCountWatcher.Dispose();

				deviceList.Clear();
				foreach (var vm in deviceViewModelLookup.Values)
				{
					vm.Dispose();
				}

				deviceViewModelLookup.Clear();
				tokenSource.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Immutable snapshot of one row, used only as input to the change detector.
		/// </summary>
		private class DeviceWithUpdateInfo
		{
			public DeviceWithUpdateInfo(string macAddress, string productId, string roomName,
				EUpdateWorkerStatus workerStatus, EUpdateCheckStatus checkStatus)
			{
				MacAddress = macAddress;
				ProductId = productId;
				RoomName = roomName;
				WorkerStatus = workerStatus;
				CheckStatus = checkStatus;
			}

			public string RoomName { get; }
			public string MacAddress { get; }
			public string ProductId { get; }
			public EUpdateWorkerStatus WorkerStatus { get; }
			public EUpdateCheckStatus CheckStatus { get; }
		}

		private class DeviceWithAnUpdateInfoComparer : IEqualityComparer<DeviceWithUpdateInfo>
		{
			public bool Equals(DeviceWithUpdateInfo x, DeviceWithUpdateInfo y)
			{
				if (StringComparer.OrdinalIgnoreCase.Compare(x.MacAddress, y.MacAddress) != 0)
				{
					return false;
				}

				if (StringComparer.Ordinal.Compare(x.RoomName, y.RoomName) != 0)
				{
					return false;
				}
				return true;
			}

			public int GetHashCode(DeviceWithUpdateInfo obj)
			{
				// Hashes only the room name; a null room name gives 0, since masking the MAC hash
				// with 0 leaves 0. Rows that are equal share a room name, so their hashes match.
				return obj?.RoomName?.GetHashCode() ?? obj?.MacAddress?.GetHashCode() & 0 ?? 0;
			}
		}
	}
}
