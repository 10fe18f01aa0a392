/*
 * Holds an immutable snapshot of pin status: the subscribed UDN, supported modes, device and
 * account pin counts and limits, account and cloud flags, a status, and the list of media presets.
 * Changes are made by methods that each return a new instance, copying every property except the
 * ones they replace, so callers must keep the returned object. The attributed constructor lets
 * Newtonsoft.Json rebuild a state from its serialized properties. PinsAvailable is computed from
 * CurrentStatus and marked JsonIgnore, so it is never stored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Pins;

public class PinsState
{
    /// <summary>
    /// Same as the parameterless constructor: status WaitingForRoom with every other property
    /// empty, zero or false.
    /// </summary>
    public static PinsState WaitingForRoom()
    {
        return new PinsState();
    }

    public static PinsState NotSupported()
    {
        return new PinsState(EPinsStatus.Unsupported);
    }

    public PinsState()
        : this(EPinsStatus.WaitingForRoom)
    {
    }

    /// <summary>
    /// Every property except the status gets an empty default: UDN string.Empty, no modes, counts
    /// and limits 0, both flags false, no pins.
    /// </summary>
    public PinsState(EPinsStatus status)
        : this(string.Empty, [], 0, 0, 0, 0, false, false, status, Array.Empty<IMediaPreset>())
    {
    }

    [JsonConstructor]
    public PinsState
    (
        string subscribedUdn,
        IEnumerable<string> supportedModes,
        uint devicePinCount,
        uint accountPinCount,
        uint devicePinMax,
        uint accountPinMax,
        bool accountPinsEnabled,
        bool cloudConnected,
        EPinsStatus currentStatus,
        IReadOnlyList<IMediaPreset> thePins
    )
    {
        SubscribedUdn = subscribedUdn;
        SupportedModes = supportedModes;
        DevicePinCount = devicePinCount;
        AccountPinCount = accountPinCount;
        DevicePinMax = devicePinMax;
        AccountPinMax = accountPinMax;
        AccountPinsEnabled = accountPinsEnabled;
        CloudConnected = cloudConnected;
        CurrentStatus = currentStatus;
        ThePins = thePins;
    }

    public IReadOnlyList<IMediaPreset> ThePins { get; }
    public uint DevicePinCount { get; }
    public uint AccountPinCount { get; }
    public uint DevicePinMax { get; }
    public uint AccountPinMax { get; }
    public bool CloudConnected { get; }
    public bool AccountPinsEnabled { get; }
    public EPinsStatus CurrentStatus { get; }
    public string SubscribedUdn { get; }
    public IEnumerable<string> SupportedModes { get; }

    [JsonIgnore]
    public bool PinsAvailable => CurrentStatus switch
    {
        EPinsStatus.WaitingForRoom
            or EPinsStatus.Unsupported => false,
        _ => true,
    };

    /// <summary>
    /// Replaces only AccountPinsEnabled and CloudConnected; counts, limits, status, UDN, modes and
    /// pins carry over unchanged.
    /// </summary>
    public PinsState UpdateWithAccountStatus(AccountPinStatus accountPinStatus)
    {
        return new PinsState(SubscribedUdn, SupportedModes, DevicePinCount, AccountPinCount,
            DevicePinMax, AccountPinMax,
            accountPinStatus.AccountPinsEnabled, accountPinStatus.CloudConnected,
            CurrentStatus, ThePins);
    }

    public PinsState SetSupportedModes(IEnumerable<string> supportedModes)
    {
        return new PinsState(SubscribedUdn, supportedModes, DevicePinCount, AccountPinCount,
            DevicePinMax, AccountPinMax,
            AccountPinsEnabled, CloudConnected, CurrentStatus, ThePins);
    }

    public PinsState SetSubscribedUdn(string subscribedUdn)
    {
        return new PinsState(subscribedUdn, SupportedModes, DevicePinCount, AccountPinCount,
            DevicePinMax, AccountPinMax,
            AccountPinsEnabled, CloudConnected, CurrentStatus, ThePins);
    }

    /// <summary>
    /// Limits are read from pinStatus, while counts, pins and status come from the separate
    /// arguments. SubscribedUdn, SupportedModes and both account flags are kept.
    /// </summary>
    public PinsState UpdateWithPinStatus(PinStatus pinStatus, uint devicePinCount, uint accountPinCount,
        IReadOnlyList<IMediaPreset> thePins, EPinsStatus status)
    {
        return new PinsState(SubscribedUdn, SupportedModes, devicePinCount, accountPinCount,
            pinStatus.DevicePinMax, pinStatus.AccountPinMax,
            AccountPinsEnabled, CloudConnected, status, thePins);
    }
}
