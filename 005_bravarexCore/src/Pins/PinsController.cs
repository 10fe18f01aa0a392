/*
 * Serves one room's pins. A PinsWatcher over the room pins object publishes PinsState, and the
 * controller keeps the latest one in a field, so the checks and InvokePinAtIndex read a snapshot
 * without subscribing. Writes, deletes and swaps go straight to the room pins object. The
 * controller gets that object from the factory when it is built, and disposes it on the room's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using bravarex.Core.ValueConverters.MediaMetadata;
using CyreTro.Os.App;

namespace bravarex.Core.Pins
{
    /// <summary>
    /// The pins of one room: watches them through a room pins watcher and reads, sets, deletes and swaps them on it.
    /// </summary>
    internal class PinsController : IPinsController
    {
        private readonly ILog log;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly IDisposableStandardRoomWatcherPins roomPins;
        private readonly PinsWatcher pinsWatcher;
        private readonly IDisposable stateWatcher;
        /// <summary>
        /// Starts as WaitingForRoom, so SupportsPins and every Can* check answer false until the
        /// watcher's first state arrives.
        /// </summary>
        private PinsState state = PinsState.WaitingForRoom();

        /// <summary>
        /// Built on the room's watchable thread, which the pins watcher asserts.
        /// </summary>
        public PinsController(ILog log, IStandardRoom room, ITagManager tagManager, Func<IStandardRoom, IDisposableStandardRoomWatcherPins> roomPinsFactory)
        {
            this.log = log;
            this.tagManager = tagManager;
            this.thread = room.Network;
            this.roomPins = roomPinsFactory(room);
            this.pinsWatcher = new PinsWatcher(this.roomPins, this.thread);
            // The subscription only mirrors each published state into the field that the
            // synchronous checks read.
            this.stateWatcher = this.pinsWatcher.State.Subscribe(s => this.state = s);
        }

        public bool SupportsPins => this.state.PinsAvailable;

        public IObservable<PinsState> State => this.pinsWatcher.State;

        /// <summary>
        /// The metadata must carry a pin uri and a mode the room supports (unless the toggle skips that check).
        /// </summary>
        public bool CanPin(IMediaMetadata metadata)
        {
            // Mode, type and the pin uri tag must all be non-empty. For example, a mode missing
            // from SupportedModes gives false unless the toggle is on.
            var (mode, type) = PinsManager.GetPinModeAndType(metadata, this.tagManager);
            var current = this.state;
            return current.PinsAvailable
                && !string.IsNullOrEmpty(mode) && !string.IsNullOrEmpty(type)
                && !string.IsNullOrEmpty(metadata[this.tagManager.Pins.Uri]?.Value)
                && (FeatureToggles.Current.SkipPinsSupportedModesCheck || current.SupportedModes.Contains(mode));
        }

        /// <summary>
        /// A room whose DevicePinMax is 0 takes no device pins, whatever the metadata.
        /// </summary>
        public bool CanPinToDevice(IMediaMetadata metadata) => this.state.DevicePinMax > 0 && CanPin(metadata);

        public bool CanPinToAccount(IMediaMetadata metadata)
        {
            var current = this.state;
            // The app-wide toggle and the room's own flag must both be on. The room must also be
            // cloud connected and allow at least one account pin.
            return FeatureToggles.Current.AccountPinsEnabled && current.AccountPinsEnabled && current.CloudConnected
                && current.AccountPinMax > 0 && CanPin(metadata);
        }

        public async Task<EPinInvokeResult> InvokePinAtIndex(uint index, Action<IMediaPreset> onPinPlay)
        {
            var current = this.state;
            if (!current.PinsAvailable)
            {
                return EPinInvokeResult.PinsUnavailable;
            }

            // The index is unsigned, so only the upper bound needs checking. With 6 slots, index 6
            // gives IndexTooLarge.
            if (index >= current.ThePins.Count)
            {
                return EPinInvokeResult.IndexTooLarge;
            }

            var pin = current.ThePins[(int)index];
            // An empty slot is held as null in ThePins.
            if (pin == null)
            {
                return EPinInvokeResult.PinNotSet;
            }

            // The callback runs before Play is awaited, so the caller hears of the pin even if
            // Play is slow or fails.
            onPinPlay?.Invoke(pin);
            await pin.Play();
            return EPinInvokeResult.Success;
        }

        public async Task SetPin(uint index, IMediaMetadata metadata, bool shuffle)
        {
            // SetPin checks nothing itself; the mode, type and uri checks live in CanPin. The
            // description is always passed as empty, and the artwork is taken at default quality.
            var (mode, type) = PinsManager.GetPinModeAndType(metadata, this.tagManager);
            var uri = metadata[this.tagManager.Pins.Uri]?.Value;
            var title = PinTitleValueConverter.Convert(metadata, this.tagManager);
            var artworkUri = MediaMetadataArtworkValueConverter.Convert(metadata, EDesiredArtworkQuality.Default, false, this.tagManager);
            this.log.Write($"Setting pin {index}: {mode}://{type} shuffle: {shuffle}");
            await this.roomPins.Set(index, mode, type, uri, title, string.Empty, shuffle, artworkUri);
        }

        /// <summary>
        /// Changing shuffle rewrites the whole pin from the metadata, with only the shuffle flag
        /// new.
        /// </summary>
        public Task ToggleShuffle(uint index, IMediaMetadata pin, bool newShuffleValue) => SetPin(index, pin, newShuffleValue);

        /// <summary>
        /// The values are pin ids, as the room deletes by id.
        /// </summary>
        public async Task DeletePins(IReadOnlyList<uint> pinsToDelete)
        {
            // Deletes run one at a time, each awaited before the next, so an exception stops the
            // remaining ones.
            foreach (var id in pinsToDelete)
            {
                await this.roomPins.Delete(id);
            }
        }

        /// <summary>
        /// Two distinct slots of the current pins, at least one of them set.
        /// </summary>
        public bool CanSwap(PinSwapPayload payload)
        {
            // Both indices must fall inside the current slots. A swap of two empty slots is
            // refused.
            var count = this.state.ThePins.Count;
            return this.state.PinsAvailable && payload.Pin1 != null && payload.Pin2 != null
                && payload.Pin1.Index != payload.Pin2.Index
                && payload.Pin1.Index < count && payload.Pin2.Index < count
                && (payload.Pin1.IsAssigned || payload.Pin2.IsAssigned);
        }

        /// <summary>
        /// CanSwap is not called here. Each side passes its slot index and its preset id, which is
        /// 0 for an empty slot.
        /// </summary>
        public async Task Swap(PinSwapPayload payload) =>
            await this.roomPins.Swap(payload.Pin1.Index, IdOf(payload.Pin1), payload.Pin2.Index, IdOf(payload.Pin2));

        /// <summary>
        /// An empty slot has no preset and so no id; it is given as 0.
        /// </summary>
        private static uint IdOf(IPin pin) => pin.IsAssigned ? uint.Parse(pin.MediaPreset.CreateIdentifier().Id) : 0;

        public void Dispose()
        {
            // The state subscription goes first and the watcher next; the room pins object, owned
            // here, is then disposed on the room's thread.
            this.stateWatcher.Dispose();
            this.pinsWatcher.Dispose();
            this.thread.Execute(() => this.roomPins.Dispose());
        }
    }
}
