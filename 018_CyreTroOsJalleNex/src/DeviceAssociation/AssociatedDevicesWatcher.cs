/*
 * Merges two sources into one watchable list keyed by product id: products seen on the local
 * network, which arrive through the unordered watcher callbacks, and the account's associated
 * devices, matched on serial number. Every change goes through Entry, which finds or creates a
 * Device, and then through Publish, which drops entries that have neither source and updates
 * Devices only when its set of members changes. Each Device holds its own watchables for
 * association state, connection and room. While its product is present, it opens a cloud proxy
 * through the product's device. The products collection is registered and unregistered on the
 * watchable thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    // The local products joined with the account's associated devices, one entry per product id: a product reports its
    // association through its cloud service (ToCurrentUser when the account's list holds it too); a listed device not on
    // the network reads DeviceNotPresent.
    public class AssociatedDevicesWatcher : IAssociatedLocalDeviceCollection, IUnorderedWatcher<IProxyProduct>, IDisposable
    {
        private readonly IWatchableThread thread;
        private readonly IWatchableUnordered<IProxyProduct> products;
        private readonly IWatchable<IAuthenticationStatus> status;
        private readonly Watchable<IEnumerable<IAssociatedLocalDevice>> devices;
        /// <summary>
        /// A product and an account device share an entry when ProductId equals the device's
        /// SerialNumber, e.g. product "X1" and a listed device with serial "X1" merge into one
        /// Device.
        /// </summary>
        private readonly Dictionary<string, Device> byId = new Dictionary<string, Device>();
        private readonly IDisposable cloudWatcher;

        public AssociatedDevicesWatcher(IWatchableThread thread, IWatchableUnordered<IProxyProduct> products, IWatchable<IEnumerable<IAssociatedDevice>> cloudDevices,
            IWatchable<IAuthenticationStatus> status, ILog log)
        {
            this.thread = thread;
            this.products = products;
            this.status = status;
            this.devices = new Watchable<IEnumerable<IAssociatedLocalDevice>>(thread, "AssociatedLocalDevices", new IAssociatedLocalDevice[0]);
            // Registration is scheduled onto the watchable thread, the same thread Dispose uses to
            // remove it.
            thread.Schedule(() => products.AddWatcher(this));
            this.cloudWatcher = cloudDevices.CreateWatcher(this.CloudChanged);
        }

        public IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices => this.devices;

        /// <summary>
        /// Open, initialised and close need no action; entries change only on add and remove.
        /// </summary>
        public void UnorderedOpen() { }
        public void UnorderedInitialised() { }
        public void UnorderedClose() { }

        public void UnorderedAdd(IProxyProduct product)
        {
            // A product whose id already has an entry, from the account list or an earlier add,
            // reuses that entry, so its cloud record is kept.
            this.Entry(product.ProductId).SetProduct(product);
            this.Publish();
        }

        public void UnorderedRemove(IProxyProduct product)
        {
            // Only the product currently held is cleared, so a remove for a product already
            // replaced under the same id does nothing. The entry itself stays if the account still
            // lists it.
            if (this.byId.TryGetValue(product.ProductId, out var device) && device.Product == product)
            {
                device.SetProduct(null);
                this.Publish();
            }
        }

        private void CloudChanged(IEnumerable<IAssociatedDevice> list)
        {
            // Devices without a serial number cannot be matched and are skipped; if serial numbers
            // repeat, the first record wins, e.g. two records with serial "X1" leave one entry for
            // "X1".
            var listed = list.Where(d => d.SerialNumber != null).GroupBy(d => d.SerialNumber).ToDictionary(g => g.Key, g => g.First());
            // Every existing entry gets the matching record or null, so an entry whose device is
            // no longer listed loses its cloud record.
            foreach (var device in this.byId.Values.ToArray())
            {
                device.SetCloud(listed.TryGetValue(device.ProductId, out var item) ? item : null);
            }
            // Then listed devices with no entry yet get one; entries set in the first loop receive
            // the same record again, which only stores it and refreshes.
            foreach (var item in listed.Values)
            {
                this.Entry(item.SerialNumber).SetCloud(item);
            }
            this.Publish();
        }

        /// <summary>
        /// A new entry starts with no product and no cloud record, and its association state starts
        /// as NotReady.
        /// </summary>
        private Device Entry(string productId)
        {
            if (!this.byId.TryGetValue(productId, out var device))
            {
                this.byId.Add(productId, device = new Device(this, productId));
            }
            return device;
        }

        // Entries neither on the network nor listed any more are dropped; the list changes only when its members do.
        private void Publish()
        {
            // Dropped entries are removed before the comparison, so they never reach the published
            // list; they are disposed only after the update, once the list no longer holds them.
            var gone = this.byId.Values.Where(d => d.Product == null && d.Cloud == null).ToArray();
            foreach (var device in gone)
            {
                this.byId.Remove(device.ProductId);
            }
            // The comparison is by reference and ignores order, so a reordering or a change inside
            // an entry publishes nothing; an entry's own changes go out through its own
            // watchables.
            if (!this.devices.Value.ToHashSet().SetEquals(this.byId.Values))
            {
                this.devices.Update(this.byId.Values.ToArray());
            }
            foreach (var device in gone)
            {
                device.Dispose();
            }
        }

        /// <summary>
        /// The cloud watcher is disposed first so that CloudChanged builds no new entries;
        /// unregistering and disposing the entries then run on the watchable thread through
        /// Execute.
        /// </summary>
        public void Dispose()
        {
            this.cloudWatcher.Dispose();
            this.thread.Execute(() =>
            {
                this.products.RemoveWatcher(this);
                foreach (var device in this.byId.Values)
                {
                    device.Dispose();
                }
                this.byId.Clear();
            });
            this.devices.Dispose();
        }

        /// <summary>
        /// One product id's merged view. Product and Cloud may each be null, but Publish removes
        /// the entry once both are null.
        /// </summary>
        private class Device : IAssociatedLocalDevice, IDisposable
        {
            private readonly AssociatedDevicesWatcher owner;
            private readonly Watchable<ECloudAssociationState> associationState;
            private readonly Watchable<bool> isConnected;
            private readonly Watchable<string> room;
            private CancellationTokenSource cancellation;
            private IProxyCloud proxy;
            private IDisposable roomWatcher;
            private IDisposable statusWatcher;

            public Device(AssociatedDevicesWatcher owner, string productId)
            {
                this.owner = owner;
                this.ProductId = productId;
                // The state reads NotReady until a product arrives and its proxy is created.
                this.associationState = new Watchable<ECloudAssociationState>(owner.thread, "AssociationState", ECloudAssociationState.NotReady);
                this.isConnected = new Watchable<bool>(owner.thread, "IsConnected", false);
                this.room = new Watchable<string>(owner.thread, "Room", null);
            }

            public IProxyProduct Product { get; private set; }
            public IAssociatedDevice Cloud { get; private set; }
            public string ProductId { get; }
            public string ModelName => this.Product?.ModelName ?? this.Cloud?.ModelName;
            public string ManufacturerName => this.Cloud?.ManufacturerName;
            public string ProductImageUri => this.Product?.ProductImageUri ?? this.Cloud?.ProductImageUri;
            public IWatchable<ECloudAssociationState> AssociationState => this.associationState;
            public IWatchable<bool> IsConnected => this.isConnected;
            public IWatchable<string> Room => this.room;

            /// <summary>
            /// The token is read from the status at the time of the call; the association then runs
            /// on the watchable thread through the proxy, which throws InvalidOperationException if
            /// the product is not on the network.
            /// </summary>
            public Task Associate()
            {
                var token = this.owner.status.Value.BearerToken;
                return this.owner.thread.ScheduleTask(() => this.Proxy().Associate(token));
            }

            // The owner's unlink goes through the account's devices service.
            public Task Disassociate()
            {
                return this.owner.thread.ScheduleTask(() => (this.Cloud ?? throw new InvalidOperationException(this.ProductId + " is not associated with the account")).Disassociate());
            }

            public Task<string> GetChallengeResponse(string challenge)
            {
                return this.owner.thread.ScheduleTask(() => this.Proxy().GetChallengeResponse(challenge));
            }

            /// <summary>
            /// The proxy is set only from the proxy callback in SetProduct until the next Release.
            /// </summary>
            private IProxyCloud Proxy() => this.proxy ?? throw new InvalidOperationException(this.ProductId + " is not on the network");

            /// <summary>
            /// Release comes first, so a product replaced under the same id leaves none of the old
            /// product's watchers or its proxy behind.
            /// </summary>
            public void SetProduct(IProxyProduct product)
            {
                this.Release();
                this.Product = product;
                if (product != null)
                {
                    this.roomWatcher = product.Room.CreateWatcher(r => this.room.Update(r));
                    // The token lets Release cancel a proxy creation that is still pending when
                    // the product changes or goes.
                    var token = (this.cancellation = new CancellationTokenSource()).Token;
                    product.Device.Create<IProxyCloud>(proxy =>
                    {
                        this.proxy = proxy;
                        this.isConnected.Update(true);
                        // Each change of the proxy's association status recomputes the state.
                        this.statusWatcher = proxy.AssociationStatus.CreateWatcher(_ => this.Refresh());
                    }, token);
                }
                // Until the proxy arrives, this gives NotReady for a present product and
                // DeviceNotPresent for an absent one.
                this.Refresh();
            }

            public void SetCloud(IAssociatedDevice cloud)
            {
                this.Cloud = cloud;
                this.Refresh();
            }

            private void Refresh()
            {
                // With no product, the room shows the device's name from the account list, or null
                // if it is not listed.
                if (this.Product == null)
                {
                    this.room.Update(this.Cloud?.Name);
                    this.associationState.Update(ECloudAssociationState.DeviceNotPresent);
                    return;
                }
                // Maps the proxy's status string. "Associated" splits on whether the account list
                // holds the device: with no cloud record it gives Associated, with one it gives
                // AssociatedToCurrentUser. Unknown strings read NotReady.
                var state = this.proxy == null ? ECloudAssociationState.NotReady : this.proxy.AssociationStatus.Value switch
                {
                    "Associated" => this.Cloud != null ? ECloudAssociationState.AssociatedToCurrentUser : ECloudAssociationState.Associated,
                    "NotAssociated" => ECloudAssociationState.NotAssociated,
                    "Unclaimed" => ECloudAssociationState.Unclaimed,
                    "NotSupported" => ECloudAssociationState.NotSupported,
                    _ => ECloudAssociationState.NotReady
                };
                this.associationState.Update(state);
            }

            /// <summary>
            /// Cancels any pending proxy creation and undoes everything SetProduct set up; fields
            /// that are already null are skipped, and isConnected ends false.
            /// </summary>
            private void Release()
            {
                this.cancellation?.Cancel();
                this.roomWatcher?.Dispose();
                this.statusWatcher?.Dispose();
                this.proxy?.Dispose();
                this.cancellation = null;
                this.roomWatcher = null;
                this.statusWatcher = null;
                this.proxy = null;
                this.isConnected.Update(false);
            }

            /// <summary>
            /// Release runs before the watchables are disposed because it updates isConnected.
            /// </summary>
            public void Dispose()
            {
                this.Release();
                this.associationState.Dispose();
                this.isConnected.Dispose();
                this.room.Dispose();
            }
        }
    }
}
