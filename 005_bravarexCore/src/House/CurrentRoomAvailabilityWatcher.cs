using System;
using System.Reactive.Linq;
using Redux;

namespace bravarex.Core.House
{
    /// <summary>
    /// Follows whether the selected room is in the room cache and available, emitting only changes.
    /// </summary>
    public class CurrentRoomAvailabilityWatcher : ICurrentRoomAvailabilityWatcher
    {
        public CurrentRoomAvailabilityWatcher(IStore<AppState> store)
        {
            WhenRoomAvailabilityChanges = store
                .Select(state => state.House.GetCurrentHouseState().SelectedRoomIsAvailable)
                .DistinctUntilChanged();
        }

        public IObservable<bool> WhenRoomAvailabilityChanges { get; }
    }
}
