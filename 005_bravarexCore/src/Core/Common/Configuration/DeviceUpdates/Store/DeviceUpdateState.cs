/*
 * Holds the immutable data for device updates: a read-only map from MAC address to DeviceState,
 * plus queries over that map. DeviceState bundles product information, availability and update
 * flags, update-check and worker status, a pending update and a progress value.
 * DeviceUpdateReducer builds new objects of these types instead of changing existing ones. The
 * JSON attributes let Newtonsoft rebuild the getter-only types through their constructors and fill
 * in defaults for status, pending-update and progress fields missing from the JSON.
 * IsUpdateAvailable and NeedsRecovery combine several fields into per-device answers, which the
 * state-level queries then gather across all devices.
 */
using System.ComponentModel;
using teldaBex.DeviceUpdates;
using Newtonsoft.Json;

namespace Core.Common.Configuration.DeviceUpdates.Store;

public class DeviceUpdateState
{
	public DeviceUpdateState()
	{
		Devices =  new Dictionary<string, DeviceState>();
	}

	/// <summary>
	/// Stores the dictionary reference as given; the reducer passes in the dictionary it has just
	/// edited.
	/// </summary>
	public DeviceUpdateState(IReadOnlyDictionary<string, DeviceState> devices )
	{
		Devices = devices;
	}

	public IReadOnlyDictionary<string, DeviceState> Devices { get; }

	/// <summary>
	/// Returns true if ANY device has an update available
	/// </summary>
	public bool AnyDeviceNeedsUpdate()
	{
		// Returns false for an empty map.
		return Devices.Values.Any( entry => entry.IsUpdateAvailable() );
	}

	public DeviceState GetStateForDevice( string macAddress )
	{
		// Null is checked first because a standard dictionary throws on a null key in TryGetValue.
		// An unknown MAC also yields null.
		if ( macAddress == null )
		{
			return null;
		}

		DeviceState deviceState = null;
		Devices.TryGetValue( macAddress, out deviceState );

		return deviceState;
	}

	public (string macAddress, DeviceState devieState) GetByDeviceUdn( string udn )
	{
		// A linear scan that returns the first match in dictionary enumeration order. Entries with
		// null ProductInformation are skipped, and no match gives (null, null).
		foreach ( var (key, value) in Devices )
		{
			if ( value.ProductInformation != null && value.ProductInformation.Udn == udn )
			{
				return (key, value);
			}
		}

		return (null, null);
	}

	public IReadOnlyList<DeviceState> GetDevicesRequiringRecovery()
	{
		// The capacity is set to the device count, which is the largest the result can be.
		var deviceStates = new List<DeviceState>(Devices.Count);
		
		foreach ( var device in Devices.Values )
		{
			if ( device.NeedsRecovery() )
			{
				deviceStates.Add( device );
			}
		}
		
		return deviceStates;
	}
}

public class ProductInformationState
{
	public ProductInformationState() : this( string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false )
	{
	}

	/// <summary>
	/// Newtonsoft matches JSON properties to these parameters by name, which is how the getter-only
	/// properties get their values during deserialization.
	/// </summary>
	[JsonConstructor]
	public ProductInformationState( string udn, string productId, string roomName, string deviceName, string model, string productImage,
		string currentFirmwareVersion, bool isInFallback )
	{
		Udn = udn;
		ProductId = productId;
		RoomName = roomName;
		DeviceName = deviceName;
		Model = model;
		ProductImage = productImage;
		IsInFallback = isInFallback;
		CurrentFirmwareVersion = currentFirmwareVersion;
	}

	public string Udn { get; }

	public string ProductId { get; }

	public string RoomName { get; }

	public string DeviceName { get; }

	public string Model { get; }

	public string ProductImage { get; }

	public bool IsInFallback { get; }

	public string CurrentFirmwareVersion { get; }
}

public class DeviceState
{
	public DeviceState( ProductInformationState productInformation, bool supportsUpdating, bool isAvailable,
		bool executorRunning, string updateMessage, EUpdateCheckStatus updateCheckStatus, PendingUpdateState pendingUpdateState,
		EUpdateWorkerStatus updateWorkerStatus, int updateProgressPercentage )
	{
		ProductInformation = productInformation;
		IsAvailable = isAvailable;
		ExecutorRunning = executorRunning;
		UpdateMessage = updateMessage;
		SupportsUpdating = supportsUpdating;
		UpdateCheckStatus = updateCheckStatus;
		PendingUpdateState = pendingUpdateState;
		UpdateWorkerStatus = updateWorkerStatus;
		UpdateProgressPercentage = updateProgressPercentage;
	}

	public bool SupportsUpdating { get; }
	public bool IsAvailable { get; }
	public bool ExecutorRunning { get; }

	public string UpdateMessage { get; }
	public ProductInformationState ProductInformation { get; }

	/// <summary>
	/// Populate makes Newtonsoft use the DefaultValue when the JSON lacks this property, so stored
	/// data without it still deserializes to a defined value.
	/// </summary>
	[DefaultValue( null )]
	[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate )]
	public PendingUpdateState PendingUpdateState { get; }

	[DefaultValue( EUpdateCheckStatus.Unknown )]
	[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate )]
	public EUpdateCheckStatus UpdateCheckStatus { get; }

	[DefaultValue( EUpdateWorkerStatus.Idle )]
	[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate )]
	public EUpdateWorkerStatus UpdateWorkerStatus { get; }

	[DefaultValue( 0 )]
	[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate )]
	public int UpdateProgressPercentage { get; }

	/// <summary>
	/// Example: a device with status UpdateAvailable that is not available gives false, so
	/// AnyDeviceNeedsUpdate ignores it.
	/// </summary>
	public bool IsUpdateAvailable()
	{
		return UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable && IsAvailable;
	}

	public bool NeedsRecovery()
	{
		if ( !IsAvailable )
		{
			return false;
		}

		if ( !SupportsUpdating )
		{
			return false;
		}

		// When ProductInformation is null, this comparison gives null rather than false, so the
		// check falls through as if the device were in fallback.
		if ( ProductInformation?.IsInFallback == false )
		{
			return false;
		}

		// Example: a device that is available, update-capable, in fallback, with an Idle worker
		// and its executor running, gives false; the same device with its executor stopped gives
		// true.
		return UpdateWorkerStatus == EUpdateWorkerStatus.Updating || !ExecutorRunning;
	}
}

public class ExaktUpdate
{
	public string DeviceId { get; set; }

	public string Description { get; set; }
}

public class PendingUpdateState
{
	/// <summary>
	/// The ExaktUpdates sequence is kept exactly as passed in.
	/// </summary>
	public PendingUpdateState( string newFirmwareVersion, DateTime releaseDate, IEnumerable<ExaktUpdate> exaktUpdates )
	{
		ReleaseDate = releaseDate;
		NewFirmwareVersion = newFirmwareVersion;
		ExaktUpdates = exaktUpdates;
	}

	public DateTime ReleaseDate { get; }

	[DefaultValue( null )]
	[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate )]
	public string NewFirmwareVersion { get; }

	public IEnumerable<ExaktUpdate> ExaktUpdates { get; }
}
