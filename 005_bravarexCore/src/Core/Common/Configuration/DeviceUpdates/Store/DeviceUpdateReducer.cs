/*
 * Turns device update actions into a new DeviceUpdateState whose Devices map is keyed by MAC
 * address. Reduce picks a handler by the action's runtime type. Each handler takes the dictionary
 * from MutableCopy, puts in a freshly built DeviceState that repeats every field of the old one
 * except the one the action sets, and wraps the dictionary in a new DeviceUpdateState. A device
 * must be created by UpdatableDeviceAdd before availability, update-support or executor actions
 * arrive for it, because those three handlers look the MAC up without a check. The remaining
 * setters ignore unknown MACs.
 */
using Core.Common.Redux;
using teldaBex.DeviceUpdates;
using meldaTo;
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store;

public class DeviceUpdateReducer
{
	private readonly ILog log;

	public DeviceUpdateReducer( ILog log )
	{
		this.log = log;
	}

	/// <summary>
	/// Action types that match no case fall through the switch and return the same previousState
	/// instance. Every matched case returns a new DeviceUpdateState, even when its handler found
	/// nothing to change.
	/// </summary>
	public DeviceUpdateState Reduce( DeviceUpdateState previousState, IAction action )
	{
		var state = previousState;

		switch ( action )
		{
			case PrepareForStartup prepareForStartup:
				state = PrepareForStartup( previousState, prepareForStartup );
				break;
			case UpdatableDeviceAdd added:
				state = DeviceAdd( previousState, added );
				break;
			case UpdatableDeviceSetAvailablity setAvalability:
				state = SetAvailability( previousState, setAvalability );
				break;
			case UpdatableDeviceSetSupportsUpdate setSupportsUpdate:
				state = SetSupportsUpdate( previousState, setSupportsUpdate );
				break;
			case UpdatableDeviceSetExecutorRunning setExecutorRunning:
				state = SetExecutorRunning( previousState, setExecutorRunning );
				break;
			case UpdatableDeviceSetProductInformation setProductInformation:
				state = SetProductInformation( previousState, setProductInformation );
				break;
			case UpdatableDeviceSetUpdateMessage setUpdateMessage:
				state = SetUpdateMessage( previousState, setUpdateMessage );
				break;
			case UpdatableDeviceRemove removed:
				state = DeviceRemove( previousState, removed );
				break;
			case UpdatableDeviceSetUpdateCheckStatus setStatus:
				state = SetUpdateCheckState( previousState, setStatus );
				break;
			case UpdatableDeviceSetNewUpdateInformation setNewUpdateInformation:
				state = SetNewUpdateInformation( previousState, setNewUpdateInformation );
				break;
			case UpdatableDeviceSetUpdateWorkerStatus setWorkerStatus:
				state = SetUpdateWorkerStatus( previousState, setWorkerStatus );
				break;
			case UpdatableDeviceSetProgressValue setProgressValue:
				state = SetUpdateProgress( previousState, setProgressValue );
				break;
		}

		return state;
	}

	/// <summary>
	/// Discards every device and returns an empty state, so any device tracked before startup has
	/// to be added again.
	/// </summary>
	public static DeviceUpdateState PrepareForStartup( DeviceUpdateState previousState, PrepareForStartup action )
	{
		return new();
	}

	/// <summary>
	/// A new entry starts with empty product information, no update support, not available,
	/// executor stopped, an empty message, Unknown check status, no pending update, an Idle worker
	/// and 0 percent progress. With these values IsUpdateAvailable is false. Even after
	/// availability and update support are set to true, NeedsRecovery stays false, because
	/// IsInFallback starts as false.
	/// </summary>
	private static DeviceUpdateState DeviceAdd( DeviceUpdateState previousState, UpdatableDeviceAdd action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		var deviceState = new DeviceState( new ProductInformationState(), false, false, false, string.Empty, EUpdateCheckStatus.Unknown, null,
			EUpdateWorkerStatus.Idle, 0 );
		// This uses Add rather than the indexer, so a MAC that is already present is not reset to
		// the defaults; a standard dictionary throws on such a duplicate.
		copiedDevicesDictionary.Add( action.MacAddress, deviceState );
		return new( copiedDevicesDictionary );
	}

	private static DeviceUpdateState SetSupportsUpdate( DeviceUpdateState previousState, UpdatableDeviceSetSupportsUpdate action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		// Requires the MAC to be present already; for a standard dictionary, an unknown MAC makes
		// this indexer throw KeyNotFoundException.
		var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

		// DeviceState is immutable, so changing one flag means building a new one. The arguments
		// follow the constructor order, and a swapped position would quietly move a value into
		// another field.
		var deviceState = new DeviceState( existingDeviceState.ProductInformation, action.SupportsUpdate, existingDeviceState.IsAvailable,
			existingDeviceState.ExecutorRunning, existingDeviceState.UpdateMessage, existingDeviceState.UpdateCheckStatus, existingDeviceState.PendingUpdateState,
			existingDeviceState.UpdateWorkerStatus, existingDeviceState.UpdateProgressPercentage );
		copiedDevicesDictionary[action.MacAddress] = deviceState;
		return new( copiedDevicesDictionary );
	}

	private static DeviceUpdateState SetExecutorRunning( DeviceUpdateState previousState, UpdatableDeviceSetExecutorRunning action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		// Same precondition as SetSupportsUpdate: the device must have been added first.
		var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

		var deviceState = new DeviceState( existingDeviceState.ProductInformation, existingDeviceState.SupportsUpdating, existingDeviceState.IsAvailable,
			action.IsRunning, existingDeviceState.UpdateMessage, existingDeviceState.UpdateCheckStatus, existingDeviceState.PendingUpdateState,
			existingDeviceState.UpdateWorkerStatus, existingDeviceState.UpdateProgressPercentage );
		copiedDevicesDictionary[action.MacAddress] = deviceState;
		return new( copiedDevicesDictionary );
	}

	private static DeviceUpdateState SetAvailability( DeviceUpdateState previousState, UpdatableDeviceSetAvailablity action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

		// Only the third argument comes from the action. IsAvailable gates both IsUpdateAvailable
		// and NeedsRecovery in DeviceState.
		var deviceState = new DeviceState( existingDeviceState.ProductInformation, existingDeviceState.SupportsUpdating, action.IsAvailable,
			existingDeviceState.ExecutorRunning, existingDeviceState.UpdateMessage, existingDeviceState.UpdateCheckStatus, existingDeviceState.PendingUpdateState,
			existingDeviceState.UpdateWorkerStatus, existingDeviceState.UpdateProgressPercentage );
		copiedDevicesDictionary[action.MacAddress] = deviceState;
		return new( copiedDevicesDictionary );
	}

	private static DeviceUpdateState DeviceRemove( DeviceUpdateState previousState, UpdatableDeviceRemove action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		// Removing a MAC that is not present leaves a standard dictionary unchanged, and a new
		// state object is still returned.
		copiedDevicesDictionary.Remove( action.MacAddress );
		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetProductInformation( DeviceUpdateState previousState, UpdatableDeviceSetProductInformation action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		// Unknown MACs are skipped: the entries stay as they were, but a new state object is still
		// returned. The setters below use the same guard.
		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// The whole ProductInformationState is replaced, not merged. action.ModelName goes
			// into Model and action.CurrentSoftwareVersion into CurrentFirmwareVersion.
			// IsInFallback set here decides whether NeedsRecovery can return true.
			var deviceState = new DeviceState( new ProductInformationState(
					action.Udn,
					action.ProductId,
					action.RoomName,
					action.DeviceName,
					action.ModelName,
					action.ProductImage,
					action.CurrentSoftwareVersion,
					action.IsInFallback ),
				existingDeviceState.SupportsUpdating,
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				existingDeviceState.UpdateMessage,
				existingDeviceState.UpdateCheckStatus,
				existingDeviceState.PendingUpdateState,
				existingDeviceState.UpdateWorkerStatus,
				existingDeviceState.UpdateProgressPercentage );
			copiedDevicesDictionary[action.MacAddress] = deviceState;
		}

		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetUpdateCheckState( DeviceUpdateState previousState, UpdatableDeviceSetUpdateCheckStatus action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// Only UpdateCheckStatus changes. Setting it to UpdateAvailable makes
			// IsUpdateAvailable true only if the device is also available.
			copiedDevicesDictionary[action.MacAddress] = new( existingDeviceState.ProductInformation, 
				existingDeviceState.SupportsUpdating, 
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				existingDeviceState.UpdateMessage,
				action.UpdateCheckStatus, 
				existingDeviceState.PendingUpdateState,
				existingDeviceState.UpdateWorkerStatus,
				existingDeviceState.UpdateProgressPercentage );
		}

		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetNewUpdateInformation( DeviceUpdateState previousState, UpdatableDeviceSetNewUpdateInformation action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// Any earlier pending update is replaced as a whole, and the ExaktUpdates sequence is
			// stored as the action holds it.
			var pending = new PendingUpdateState( action.NewFirmwareVersion, action.ReleaseDate, action.ExaktUpdates );

			copiedDevicesDictionary[action.MacAddress] = new( existingDeviceState.ProductInformation,
				existingDeviceState.SupportsUpdating,
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				existingDeviceState.UpdateMessage,
				existingDeviceState.UpdateCheckStatus,
				pending,
				existingDeviceState.UpdateWorkerStatus,
				existingDeviceState.UpdateProgressPercentage );
		}

		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetUpdateWorkerStatus( DeviceUpdateState previousState, UpdatableDeviceSetUpdateWorkerStatus action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// A worker status of Updating makes NeedsRecovery true for an available,
			// update-capable device whose product information is null or in fallback, even while
			// its executor is running.
			copiedDevicesDictionary[action.MacAddress] = new( existingDeviceState.ProductInformation,
				existingDeviceState.SupportsUpdating,
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				existingDeviceState.UpdateMessage,
				existingDeviceState.UpdateCheckStatus,
				existingDeviceState.PendingUpdateState,
				action.UpdateWorkerStatus,
				existingDeviceState.UpdateProgressPercentage );
		}

		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetUpdateMessage( DeviceUpdateState previousState, UpdatableDeviceSetUpdateMessage action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// UpdateMessage is taken from the action as it is, including null, whereas DeviceAdd
			// starts it as an empty string.
			copiedDevicesDictionary[action.MacAddress] = new( existingDeviceState.ProductInformation,
				existingDeviceState.SupportsUpdating,
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				action.UpdateMessage,
				existingDeviceState.UpdateCheckStatus,
				existingDeviceState.PendingUpdateState,
				existingDeviceState.UpdateWorkerStatus,
				existingDeviceState.UpdateProgressPercentage );
		}

		return new( copiedDevicesDictionary );
	}

	private DeviceUpdateState SetUpdateProgress( DeviceUpdateState previousState, UpdatableDeviceSetProgressValue action )
	{
		var copiedDevicesDictionary = previousState.Devices.MutableCopy();

		if ( copiedDevicesDictionary.ContainsKey( action.MacAddress ) )
		{
			var existingDeviceState = copiedDevicesDictionary[action.MacAddress];

			// The progress value is stored exactly as received; nothing here limits it to 0
			// through 100.
			copiedDevicesDictionary[action.MacAddress] = new( existingDeviceState.ProductInformation,
				existingDeviceState.SupportsUpdating,
				existingDeviceState.IsAvailable,
				existingDeviceState.ExecutorRunning,
				existingDeviceState.UpdateMessage,
				existingDeviceState.UpdateCheckStatus,
				existingDeviceState.PendingUpdateState,
				existingDeviceState.UpdateWorkerStatus,
				action.NewProgressValue );
		}

		return new( copiedDevicesDictionary );
	}
}
