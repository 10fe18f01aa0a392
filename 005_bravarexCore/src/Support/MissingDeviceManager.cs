/*
 * Tracks the MAC addresses of devices the topology removed and publishes whether any of them are
 * still missing. The constructor registers the instance as an unordered watcher of the topology's
 * device list on the watchable thread, so the add and remove callbacks arrive there. A removal
 * records the address and a re-add clears it. HasMissingDevices starts false and replays its
 * latest value to new subscribers.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using CyreTro.Os.App;

namespace bravarex.Core.Support
{
    /// <summary>
    /// Remembers devices that went away (by MAC address) until they come back, for example a
    /// device restarting during an update, and reports whether any are still missing.
    /// </summary>
    internal class MissingDeviceManager : IUnorderedWatcher<IVolkanoDevice>, IDisposable
    {
        private readonly IWatchableThread thread;
        private readonly ITopologyVolkano topologyVolkano;
        /// <summary>
        /// A set, so removing the same address again publishes nothing new.
        /// </summary>
        private readonly HashSet<string> missingDevices = new HashSet<string>();
        private readonly BehaviorSubject<bool> hasMissingDevices = new BehaviorSubject<bool>(false);

        public MissingDeviceManager(IWatchableThread thread, ITopologyVolkano topologyVolkano)
        {
            this.thread = thread;
            this.topologyVolkano = topologyVolkano;
            thread.Schedule(() => topologyVolkano.Devices.AddWatcher(this));
        }

        public IObservable<bool> HasMissingDevices => hasMissingDevices;

        public void UnorderedOpen() { }
        public void UnorderedInitialised() { }
        public void UnorderedClose() { }

        public void UnorderedAdd(IVolkanoDevice item)
        {
            // Only an address that was missing publishes. With two missing, one returning
            // publishes true and the second publishes false.
            if (missingDevices.Remove(item.MacAddress))
            {
                hasMissingDevices.OnNext(missingDevices.Count > 0);
            }
        }

        public void UnorderedRemove(IVolkanoDevice item)
        {
            if (missingDevices.Add(item.MacAddress))
            {
                hasMissingDevices.OnNext(true);
            }
        }

        public void Dispose()
        {
            // The watcher is removed before subscribers get completion.
            thread.Execute(() => topologyVolkano.Devices.RemoveWatcher(this));
            hasMissingDevices.OnCompleted();
            hasMissingDevices.Dispose();
        }
    }
}
