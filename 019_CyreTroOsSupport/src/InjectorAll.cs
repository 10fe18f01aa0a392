/*
 * Keeps one shared list of discovered UPnP devices and passes add and remove events on to
 * registered watchers. A CpDeviceListUpnpAll reports devices through the Added and Removed
 * callbacks, which keep a UDN-keyed dictionary and hold a reference on each device. When mDNS is
 * enabled, browse and listen streams from a SydeLiaClient feed device XML into the same list
 * through TryAdd, as NotifyOfDeviceLocation does. The watchers list also serves as the lock for
 * the device dictionary, so a watcher added late can replay current devices without racing the
 * callbacks. All watchers are expected to be removed before Dispose.
 */
using System.Collections.Generic;
using System.Linq;

using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using meldaTo;

using SydeLia;
using System;

namespace CyreTro.Os.Support
{
    public class InjectorAll : IDisposable
    {
        readonly meldaTo.ILog log;
        readonly DisposeHandler disposeHandler;
        readonly CpDeviceListUpnp deviceList;
        readonly SydeLiaClient bonjourClient;
        readonly List<IInjectorAllWatcher> watchers;
        readonly Dictionary<string, ICpDevice> currentDevices;
        readonly IDisposable bonjourCyreTroListeningSubscription;

        /// <summary>
        /// Not readonly because Refresh(true) replaces it with a fresh browse subscription; it
        /// stays null when mDNS is disabled.
        /// </summary>
        IDisposable bonjourCyreTroSearchSubscription;

        public InjectorAll(meldaTo.ILog log, bool enableMDns)
        {
            this.log = log;
            this.disposeHandler = new DisposeHandler();
            this.watchers = new List<IInjectorAllWatcher>(4);
            this.currentDevices = new Dictionary<string, ICpDevice>(4);

            this.deviceList = new CpDeviceListUpnpAll(Added, Removed);

            // With mDNS off, bonjourClient and both subscriptions stay null, which the null checks
            // in Refresh and Dispose rely on.
            if (enableMDns)
            {
                this.bonjourClient = new SydeLiaClient(log);
                this.bonjourCyreTroSearchSubscription = this.bonjourClient.BrowseForCyreTroServicesOnTheDomain()
                                                                           .Subscribe(deviceXml => this.deviceList.TryAdd(deviceXml));
                this.bonjourCyreTroListeningSubscription = this.bonjourClient.ListenForCyreTroServicesOnDomain()
                                                                              .Subscribe(deviceXml => this.deviceList.TryAdd(deviceXml));
            }
        }

        public void AddWatcher(IInjectorAllWatcher watcher)
        {
            lock (this.watchers)
            {
                // This is only a debug-time check; in a release build a duplicate watcher is added
                // twice and receives each event twice.
                Do.DebugAssert(!this.watchers.Contains(watcher), "InjectorAllWatcher has already been added.");
                this.watchers.Add(watcher);
                // Replays the devices already known, so a late watcher sees the same set as an
                // early one; holding the lock stops Added and Removed from changing the dictionary
                // during the replay.
                foreach (var kvp in this.currentDevices)
                {
                    watcher.OnDeviceAdded(kvp.Value);
                }
            }
        }

        public void RemoveWatcher(IInjectorAllWatcher watcher)
        {
            lock (this.watchers)
            {
                this.watchers.Remove(watcher);
            }
        }

        public void Refresh(bool mdnsOnly)
        {
            this.disposeHandler.WhenNotDisposed(() =>
            {
                // An mDNS refresh restarts only the browse, by disposing the old subscription and
                // subscribing again, while the listening subscription keeps running; the UPnP list
                // is refreshed only when mdnsOnly is false.
                if (mdnsOnly)
                {
                    this.bonjourCyreTroSearchSubscription?.Dispose();
                    this.bonjourCyreTroSearchSubscription = null;
                    if (this.bonjourClient != null)
                    {
                        this.bonjourCyreTroSearchSubscription = this.bonjourClient.BrowseForCyreTroServicesOnTheDomain()
                                                                                   .Subscribe(deviceXml => this.deviceList.TryAdd(deviceXml));
                    }
                }

                if (!mdnsOnly)
                {
                    this.deviceList.Refresh();
                }
            });
        }

        public void NotifyOfDeviceLocation(string deviceLocation)
        {
            this.deviceList.TryAdd(deviceLocation);
        }

        void Added(CpDeviceList aList, ICpDevice aDevice)
        {
            lock (watchers)
            {
                this.log.Write("+InjectorAll {0} \n", aDevice.Udn());
                // This reference is released in Removed after watchers are told, so the device
                // stays valid while it is in currentDevices.
                aDevice.AddRef();
                string udn = aDevice.Udn();
                // Dictionary.Add throws if the same UDN is already present.
                this.currentDevices.Add(udn, aDevice);
                for (int i = 0; i < watchers.Count; i++)
                {
                    watchers[i].OnDeviceAdded(aDevice);
                }
            }
        }

        void Removed(CpDeviceList aList, ICpDevice aDevice)
        {
            lock (watchers)
            {
                this.log.Write("-InjectorAll {0}\n", aDevice.Udn());

                // Watchers are told before the entry and the reference are dropped, so they can
                // still use the device inside OnDeviceRemoved.
                for (int i = 0; i < watchers.Count; i++)
                {
                    watchers[i].OnDeviceRemoved(aDevice);
                }

                string udn = aDevice.Udn();
                currentDevices.Remove(udn);
                aDevice.RemoveRef();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposeHandler.Dispose();

                Do.DebugAssert(watchers.Count == 0, "Not all watchers have been removed from the list.");

                // The subscriptions are disposed before the client that produces them, and the
                // device list is disposed last.
                this.bonjourCyreTroListeningSubscription?.Dispose();
                this.bonjourCyreTroSearchSubscription?.Dispose();

                this.bonjourClient?.Dispose();

                this.deviceList.Dispose();
            }
        }
    }
}
