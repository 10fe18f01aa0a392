/*
 * Defines the Redux actions for per-device update state. Each action is an immutable object whose
 * values are set once in its constructor and exposed only through getters. All but two actions
 * target one device through MacAddress: they add or remove that device's entry or set fields of
 * it, and most of these setters are dispatched by UpdatableDeviceStatusWatcher. The two Perform
 * actions instead carry a sequence of addresses and are consumed by DeviceUpdateMiddleware, which
 * starts an update or a recovery for each address.
 */
#nullable enable

using System;
using Redux;
using System.Collections.Generic;
using teldaBex.DeviceUpdates;

namespace Core.Common.Configuration.DeviceUpdates.Store;

/// <summary>
/// Paired with UpdatableDeviceRemove, which the status watcher dispatches from Dispose after all of
/// its watchers are gone, so one entry spans the watcher's lifetime.
/// </summary>
public class UpdatableDeviceAdd : IAction
{
    public UpdatableDeviceAdd(string macAddress)
    {
        MacAddress = macAddress;
    }

    public string MacAddress { get; }
}

public class UpdatableDeviceRemove : IAction
{
    public UpdatableDeviceRemove(string macAddress)
    {
        MacAddress = macAddress;
    }

    public string MacAddress { get; }
}

/// <summary>
/// Built from one product information snapshot plus the device's ProductId, so a single action sets
/// all nine values together rather than one field at a time.
/// </summary>
public class UpdatableDeviceSetProductInformation : IAction
{
    public UpdatableDeviceSetProductInformation(string macAddress, string productId,
        string udn, string roomName, string deviceName, string modelName, string productImage, string currentSoftwareVersion, bool isInFallback)
    {
        Udn = udn;
        ProductId = productId;
        MacAddress = macAddress;
        RoomName = roomName;
        DeviceName = deviceName;
        ModelName = modelName;
        ProductImage = productImage;
        IsInFallback = isInFallback;
        CurrentSoftwareVersion = currentSoftwareVersion;
    }

    public string Udn { get; }
    public string ProductId { get; }
    public string MacAddress { get; }
    public string RoomName { get; }
    public string DeviceName { get; }
    public string ModelName { get; }
    public bool IsInFallback { get; }
    public string ProductImage { get; }
    public string CurrentSoftwareVersion { get; }
}

public class UpdatableDeviceSetAvailablity : IAction
{
    public UpdatableDeviceSetAvailablity(string macAddress, bool isAvailable)
    {
        MacAddress = macAddress;
        IsAvailable = isAvailable;
    }

    public string MacAddress { get; }
    public bool IsAvailable { get; }
}

public class UpdatableDeviceSetExecutorRunning : IAction
{
    public UpdatableDeviceSetExecutorRunning(string macAddress, bool isRunning)
    {
        MacAddress = macAddress;
        IsRunning = isRunning;
    }

    public string MacAddress { get; }
    public bool IsRunning { get; }
}

public class UpdatableDeviceSetSupportsUpdate : IAction
{
    public UpdatableDeviceSetSupportsUpdate(string macAddress, bool supportsUpdate)
    {
        MacAddress = macAddress;
        SupportsUpdate = supportsUpdate;
    }

    public string MacAddress { get; }
    public bool SupportsUpdate { get; }
}

public class UpdatableDeviceSetUpdateCheckStatus : IAction
{
    public UpdatableDeviceSetUpdateCheckStatus(string macAddress, EUpdateCheckStatus updateCheckStatus)
    {
        MacAddress = macAddress;
        UpdateCheckStatus = updateCheckStatus;
    }

    public string MacAddress { get; }
    public EUpdateCheckStatus UpdateCheckStatus { get; }
}

/// <summary>
/// ExaktUpdates is stored exactly as passed. The watcher passes a deferred LINQ projection, so each
/// enumeration builds fresh ExaktUpdate objects from the source update information.
/// </summary>
public class UpdatableDeviceSetNewUpdateInformation : IAction
{
    public UpdatableDeviceSetNewUpdateInformation(string macAddress, string newFirmwareVersion, DateTime releaseDate, IEnumerable<ExaktUpdate> exaktUpdates)
    {
        MacAddress = macAddress;
        ReleaseDate = releaseDate;
        NewFirmwareVersion = newFirmwareVersion;
        ExaktUpdates = exaktUpdates;
    }
    
    public string MacAddress { get; }
    public DateTime ReleaseDate { get; }
    public string NewFirmwareVersion { get; }
    public IEnumerable<ExaktUpdate> ExaktUpdates { get; }
}

public class UpdatableDeviceSetUpdateWorkerStatus : IAction
{
    public UpdatableDeviceSetUpdateWorkerStatus(string macAddress, EUpdateWorkerStatus updateWorkerStatus)
    {
        MacAddress = macAddress;
        UpdateWorkerStatus = updateWorkerStatus;
    }
    
    public string MacAddress { get; }
    public EUpdateWorkerStatus UpdateWorkerStatus { get; }
}

public class UpdatableDeviceSetUpdateMessage : IAction
{
    public UpdatableDeviceSetUpdateMessage(string macAddress, string updateMessage)
    {
        MacAddress = macAddress;
        UpdateMessage = updateMessage;
    }
    
    public string MacAddress { get; }
    public string UpdateMessage { get; }
}

/// <summary>
/// DeviceUpdateMiddleware handles this action itself and does not forward it further down the
/// dispatch chain.
/// </summary>
public class UpdatableDevicePerformUpdate : IAction
{
    /// <summary>
    /// Wraps the single address in a one-element sequence, so both constructors yield the same
    /// MacAddresses shape. An empty sequence passed to the other constructor makes the middleware
    /// do nothing.
    /// </summary>
    public UpdatableDevicePerformUpdate(string macAddress)
        : this([macAddress])
    {
    }

    public UpdatableDevicePerformUpdate(IEnumerable<string> macAddresses)
    {
        MacAddresses = macAddresses;
    }
    
    public IEnumerable<string> MacAddresses { get; }
}

/// <summary>
/// Has the same shape as UpdatableDevicePerformUpdate, but the middleware maps it to the Recover
/// update type instead of StandardUpdate.
/// </summary>
public class UpdatableDevicePerformRecover : IAction
{
    public UpdatableDevicePerformRecover(string macAddress)
        : this(new[] { macAddress }) { }

    public UpdatableDevicePerformRecover(IEnumerable<string> macAddresses)
    {
        MacAddresses = macAddresses;
    }
    
    public IEnumerable<string> MacAddresses { get; }
}

/// <summary>
/// Not dispatched by the status watcher, and the progress value's range is not checked here.
/// </summary>
public class UpdatableDeviceSetProgressValue : IAction
{
    public UpdatableDeviceSetProgressValue(string macAddress, int newValue)
    {
        MacAddress = macAddress;
        NewProgressValue = newValue;
    }

    public string MacAddress { get; }
    public int NewProgressValue { get; }
}
