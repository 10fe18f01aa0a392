using System;

namespace bravarex.Core.Pins;

internal partial class PinsManager
{
    /// <summary>
    /// Points CurrentRoomPinsState at the current room's controller; with no controller for the
    /// room yet it shows WaitingForRoom until the room is added.
    /// </summary>
    private void UpdateCurrentRoomPinsState()
    {
        lock (lockObj) {
            currentRoomStateWatcher?.Dispose();
            currentRoomStateWatcher = null;

            if (!disposed && currentRoomId != null && controllers.TryGetValue(currentRoomId, out var pinsController)) {
                currentRoomStateWatcher = pinsController.State.Subscribe(observableCurrentRoomPinsState.OnNext);
            }
            else {
                observableCurrentRoomPinsState.OnNext(PinsState.WaitingForRoom());
            }
        }
    }
}
