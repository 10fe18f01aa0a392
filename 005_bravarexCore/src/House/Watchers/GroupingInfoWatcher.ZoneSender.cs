using System.Reactive.Linq;
using CyreTro.Os.App;

namespace bravarex.Core.House.Watchers
{
    public partial class GroupingInfoWatcher
    {
        /// <summary>
        /// Follows the room's zone sender: publishes its room and, until the sender changes, its listeners.
        /// </summary>
        private void aha(IZoneSender zoneSender)
        {
            zoneSenderListenerWatcher?.Dispose();
            zoneSenderListenerWatcher = null;
            observableZoneSenderRoom.OnNext(zoneSender?.Room);
            if (zoneSender == null)
            {
                observableZoneSenderListeners.OnNext(Enumerable.Empty<IStandardRoom>());
                return;
            }
            zoneSenderListenerWatcher = zoneSender.Listeners.ToObservable().Subscribe(observableZoneSenderListeners.OnNext);
        }
    }
}
