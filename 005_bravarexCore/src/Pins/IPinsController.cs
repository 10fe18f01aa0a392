/*
 * Per-device pin controller: reports support and a PinsState stream, checks whether metadata may
 * be pinned to the device or the account, and invokes, sets, shuffles, deletes and swaps pins as
 * Tasks.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace bravarex.Core.Pins
{
    public interface IPinsController : IDisposable
    {
        bool SupportsPins { get; }
        
        IObservable<PinsState> State { get; }

        bool CanPin(IMediaMetadata metadata);

        bool CanPinToDevice(IMediaMetadata metadata);

        bool CanPinToAccount(IMediaMetadata metadata);

        /// <summary>
        /// Reports failure through EPinInvokeResult; the callback receives the pin's preset.
        /// </summary>
        Task<EPinInvokeResult> InvokePinAtIndex(uint index, Action<IMediaPreset> onPinPlay);

        Task SetPin(uint index, IMediaMetadata metadata, bool shuffle);

        Task ToggleShuffle(uint index, IMediaMetadata pin, bool newShuffleValue);

        Task DeletePins(IReadOnlyList<uint> pinsToDelete);

        bool CanSwap(PinSwapPayload payload);

        Task Swap(PinSwapPayload payload);
    }
}
