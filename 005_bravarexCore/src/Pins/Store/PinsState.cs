/*
 * Immutable snapshot of a room's pins: device and account counts and maxima, account and cloud
 * flags, subscribed udn, supported modes, overall status and the pin list. The parameterless
 * constructor gives an empty WaitingForRoom state. The JsonConstructor lets Newtonsoft.Json
 * rebuild a state from serialized values, and PinsWatcher derives each new state from the current
 * one.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Pins.Store
{
    public class PinsState
    {
        public PinsState()
        {
            this.DevicePinCount = 0;
            this.AccountPinCount = 0;
            this.DevicePinMax = 0;
            this.AccountPinMax = 0;
            this.AccountPinsEnabled = false;
            this.CloudConnected = false;
            this.SubscribedUdn = string.Empty;
            this.CurrentStatus = EPinsStatus.WaitingForRoom;
            this.ThePins = new List<IMediaPreset>(0);
            this.SupportedModes = new HashSet<string>();
        }

        /// <summary>
        /// Newtonsoft.Json matches these parameters to JSON property names ignoring case, so a
        /// parameter whose name no longer matches its property receives its default value.
        /// </summary>
        [JsonConstructor]
        public PinsState(
            string subscribedUdn,
            HashSet<string> supportedModes,
            uint devicePinCount,
            uint accountPinCount,
            uint devicePinMax,
            uint accountPinMax,
            bool accountPinsEnabled,
            bool cloudConnected,
            EPinsStatus currentStatus,
            IEnumerable<IMediaPreset> thePins
        )
        {
            this.SubscribedUdn = subscribedUdn;
            this.SupportedModes = supportedModes;
            this.DevicePinCount = devicePinCount;
            this.AccountPinCount = accountPinCount;
            this.DevicePinMax = devicePinMax;
            this.AccountPinMax = accountPinMax;
            this.AccountPinsEnabled = accountPinsEnabled;
            this.CloudConnected = cloudConnected;
            this.CurrentStatus = currentStatus;
            this.ThePins = thePins;
        }

        /// <summary>
        /// Can hold null entries, since PinsWatcher stores the whole slot list including empty
        /// slots.
        /// </summary>
        public IEnumerable<IMediaPreset> ThePins { get; }

        public uint DevicePinCount { get; }

        public uint AccountPinCount { get; }

        public uint DevicePinMax { get; }

        public uint AccountPinMax { get; }

        public bool CloudConnected { get; }

        public bool AccountPinsEnabled { get; }

        public EPinsStatus CurrentStatus { get; }

        public string SubscribedUdn { get; }

        public HashSet<string> SupportedModes { get; }
        
        /// <summary>
        /// False only while waiting for a room or when unsupported. JsonIgnore keeps this derived
        /// value out of serialized output.
        /// </summary>
        [JsonIgnore]
        public bool PinsAvailable => this.CurrentStatus switch
        {
            EPinsStatus.WaitingForRoom or EPinsStatus.Unsupported => false,
            _ => true
        };
    }
}
