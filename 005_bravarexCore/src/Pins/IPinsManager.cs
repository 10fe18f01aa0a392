using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Pins
{
    /// <summary>
    /// Handles pins across rooms; every call names the target room by id.
    /// </summary>
    public interface IPinsManager
    {
        /// <summary>
        /// False for a room with no pin service.
        /// </summary>
        bool DeviceSupportsPins(string roomId);

        /// <summary>
        /// Determines whether contextual pin actions should be displayed
        /// </summary>
        /// <param name="roomId">The id of the room to check.</param>
        /// <param name="metadata">The media metadata.</param>
        bool CanPin(string roomId, IMediaMetadata metadata);

        /// <summary>
        /// Determines whether the metadata can be pinned to the device of roomid
        /// </summary>
        bool CanPinToDevice(string roomId, IMediaMetadata metadata);

        /// <summary>
        /// Determines whether the metadata can be pinned to the selbelia account for roomid
        /// </summary>
        /// <param name="roomId">The id of thr room to check</param>
        bool CanPinToAccount(string roomId, IMediaMetadata metadata);

        /// <summary>
        /// Shuffle support depends only on the metadata, not the room.
        /// </summary>
        bool CanShuffle(IMediaMetadata metadata);

        /// <summary>
        /// Plays a given preset, whereas InvokePinIndex plays whatever is stored in a slot.
        /// </summary>
        void InvokePin(string roomId, IMediaPreset pin);

        void InvokePinIndex(string roomId, uint index);

        /// <summary>
        /// These methods return void, so the outcome is seen only through the state streams.
        /// </summary>
        void ToggleShuffle(string roomId, uint index, IMediaMetadata pin, bool newShuffleValue);

        void SetPin(string roomId, uint index, IMediaMetadata metadata, bool shuffle);

        /// <summary>
        /// Deletes by preset, whereas the controller deletes by index.
        /// </summary>
        void DeletePins(string roomId, IEnumerable<IMediaPreset> pinsToDelete);

        bool CanSwap(string roomId, PinSwapPayload payload);

        void Swap(string roomId, PinSwapPayload payload);

        /// <summary>
        /// State of the room that is current now; GetStateFor watches one named room.
        /// </summary>
        IObservable<PinsState> CurrentRoomPinsState { get; }

        /// <summary>
        /// Ids of the rooms that have a pins controller.
        /// </summary>
        IObservable<IEnumerable<string>> AvailableControllers { get; }

        IObservable<PinsState> GetStateFor(string roomId);
    }
}
