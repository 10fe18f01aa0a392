using System;
using System.Threading;
using meldaTo;
using CyreTro.Os.App;

namespace teldaBex.Common
{
    /// <summary>
    /// Base of the configurable and updatable devices: follows the current underlying device (null while
    /// it is absent), keeps its merged product information and hands each change to OnDeviceUpdated.
    /// </summary>
    internal abstract class ProductBase : IProduct, IDisposable
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Watchable<bool> watchableIsDeviceAvailable;
        private readonly Watchable<IProductInformation> watchableProductInformation;

        protected ProductBase(ILog log, IWatchableThread thread)
        {
            Log = log;
            Thread = thread;
            LockObject = new object();
            DisposeHandler = new DisposeHandler();
            cancellationTokenSource = new CancellationTokenSource();
            watchableIsDeviceAvailable = new Watchable<bool>(thread, nameof(IsDeviceAvailable), false);
            watchableProductInformation = new Watchable<IProductInformation>(thread, nameof(ProductInformation), teldaBex.ProductInformation.Empty);
        }

        protected ILog Log { get; }
        protected IWatchableThread Thread { get; }
        protected object LockObject { get; }
        protected DisposeHandler DisposeHandler { get; }
        protected CancellationToken CancellationToken => cancellationTokenSource.Token;
        protected bool DevicePresent { get; private set; }
        protected bool Disposed { get; private set; }

        public string Udn => watchableProductInformation.Value.Udn;
        public string MacAddress => watchableProductInformation.Value.MacAddress;
        public string ProductId => watchableProductInformation.Value.ProductId;
        public IWatchable<bool> IsDeviceAvailable => watchableIsDeviceAvailable;
        public IWatchable<IProductInformation> ProductInformation => watchableProductInformation;

        /// <summary>
        /// Called on the watchable thread with the device as the topology now reports it, or null when it
        /// went away; the product information keeps what was learnt before.
        /// </summary>
        public void UpdateUnderlyingDevice(IVolkanoDevice device)
        {
            lock (LockObject)
            {
                DevicePresent = device != null;
                if (device != null)
                {
                    watchableProductInformation.Update(teldaBex.ProductInformation.MergeExistingWithDevice(watchableProductInformation.Value, device));
                }
                watchableIsDeviceAvailable.Update(DevicePresent);
                OnDeviceUpdated(device);
            }
        }

        protected abstract void OnDeviceUpdated(IVolkanoDevice newDevice);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                Disposed = true;
                cancellationTokenSource.Cancel();
                DisposeHandler.Dispose();
                watchableIsDeviceAvailable.Dispose();
                watchableProductInformation.Dispose();
            }
        }
    }
}
