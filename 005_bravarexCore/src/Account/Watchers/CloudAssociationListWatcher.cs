/*
 * Keeps the cloud associations manager in step with the set of associated local devices reported
 * over a socket. The constructor builds a socket listener, feeds its device stream into a devices
 * watcher, registers itself as the manager's refresh hook and subscribes to the watcher's device
 * collection on the network thread. Open, update and close notifications become add and remove
 * calls on the manager, and disposal undoes the registration and subscription before disposing
 * both helpers.
 */
#nullable enable
using bravarex.Core.Account.Store;
using MvvmCross;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Socket;
using Redux;

namespace bravarex.Core.Account.Watchers
{
    public class CloudAssociationListWatcher : IWatcher<IEnumerable<IAssociatedLocalDevice>>, IRefreshCloudAssociations
    {
        private readonly IWatchableThread thread;

        private readonly ICloudAssociationsManager manager;
        private readonly AssociatedDevicesWatcher deviceCollection;
        private readonly AssociatedDevicesSocketListener associatedDevicesSocketListener;

        public CloudAssociationListWatcher(ITopology1 topology1, CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory, IJalleNexAuthentication jalleNexAuthentication, ILog log, ICloudAssociationsManager manager, ISocketManager socketManager)
        {            
            this.manager = manager;
            // Subscription and unsubscription of this watcher both run on this thread.
            this.thread = topology1.Network;
            this.associatedDevicesSocketListener = new(thread, httpClientFactory, jalleNexAuthentication, new SocketMessageFactory(), socketManager.ReceivedMessages, log);
            // Built from the listener's device stream, so the listener has to be created first.
            this.deviceCollection = new(thread, topology1.Products, this.associatedDevicesSocketListener.Devices, jalleNexAuthentication.Status, log);
            // Lets the manager trigger Refresh, which asks the socket listener to check now.
            this.manager.Refresh = this;
            // Queues the subscription onto the network thread instead of adding the watcher from
            // the constructor's calling thread.
            this.thread.Schedule(() =>
            {
                this.deviceCollection.Devices.AddWatcher(this);
            });
        }

        public void ItemOpen(string aId, IEnumerable<IAssociatedLocalDevice> aValue)
        {
            foreach (var item in aValue)
            {
                manager.AddCloudAssociation(item);
            }
        }

        public void ItemUpdate(string aId, IEnumerable<IAssociatedLocalDevice> aValue, IEnumerable<IAssociatedLocalDevice> aPrevious)
        {
            // Set difference with the items' default equality: previous {A,B} and current {B,C}
            // removes A and adds C, leaving B untouched.
            var newItems = aValue.Except(aPrevious);
            var removedItems = aPrevious.Except(aValue);

            foreach (var item in removedItems)
            {
                manager.RemoveCloudAssociations(item);
            }
            foreach (var item in newItems)
            {
                manager.AddCloudAssociation(item);
            }
        }

        /// <summary>
        /// On close, every device in the last reported list is removed from the manager.
        /// </summary>
        public void ItemClose(string aId, IEnumerable<IAssociatedLocalDevice> aValue)
        {
            foreach (var item in aValue)
            {
                manager.RemoveCloudAssociations(item);
            }
        }

        public void Refresh()
        {
            associatedDevicesSocketListener.CheckNow();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleared first so the manager can no longer reach Refresh on a listener that is
                // about to be disposed.
                manager.Refresh = null;
                // The watcher is removed on the network thread before the devices watcher and
                // listener it depends on are disposed.
                thread.Execute(() =>
                {
                    this.deviceCollection.Devices.RemoveWatcher(this);
                });
                deviceCollection.Dispose();
                associatedDevicesSocketListener.Dispose();
            }
        }
    }
}
