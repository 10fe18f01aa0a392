/*
 * Wraps an IHttpFramework as an HTTP server whose port and bind address follow app state. The
 * constructor subscribes to the settings in the store, scheduling SetPort on the watchable thread
 * for each change. It also registers this object as a watcher of the store's adapter, so ItemOpen
 * and ItemUpdate move the framework to the current adapter's address. Routes added through
 * AddHandler go into a router whose HandleRequest is the initial handler. Start installs a handler
 * and starts the framework and watchdog under a lock, and Dispose tears everything down, with the
 * watcher work done on the watchable thread.
 */
namespace bravarex.Core.Support
{
    using bravarex.Core.Settings.Store;
    using CyreTro.Http;
    using CyreTro.Os.App;
    using CyreTro.Os.Support;
    using CyreTro.Tcp;
    using meldaTo;

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    ///     Represents a standard HTTP server that can serve up requests from CyreTro
    ///     services.
    /// </summary>
    public class SupportHttpServer
        : ISupportHttpServer
        , IWatcher<IAdapter>
    {
        /// <summary>
        /// Port used from construction until the settings store supplies HttpServerPort.
        /// </summary>
        private const uint kDefaultPort = 4001;

        private const int kWatchdogPeriod = 10000;
        /// <summary>
        /// Applied to the framework's MaxHttpConnections in the constructor.
        /// </summary>
        private const uint kMaxHttpConnections = 10;

        /// <summary>
        /// Guards the handler field and the Start and Stop sequences, so HandleRequest never reads
        /// a handler that Start is halfway through replacing.
        /// </summary>
        private readonly object lockObject;
        private readonly ILog log;
        private readonly IHttpWatchdog watchdog;
        private readonly IHttpFramework framework;
        private readonly IDisposable storeSubscription;
        private readonly IWatchable<IAdapter> adapter;
        private readonly IWatchableThread watchableThread;
        private readonly Watchable<uint> portWatchable;
        private readonly HttpRouter router;

        /// <summary>
        /// Read by the AddWatcher callback the constructor schedules. A server disposed before that
        /// callback runs never registers as an adapter watcher.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Starts as the router's HandleRequest, and Start replaces it with the caller's delegate.
        /// </summary>
        private Func<IHttpEnvironment, Task>? handler;


        /// <summary>
        ///     Handle an incoming request we have received from a remote client
        /// </summary>
        /// <param name="aEnvironment"></param>
        private Task? HandleRequest(IHttpEnvironment aEnvironment)
        {
            lock (lockObject)
            {
                if (handler != null)
                {
                    return handler(aEnvironment);
                }
            }
            // Reached only when no handler is set, giving the caller a null task instead of a call
            // through a null delegate.
            return null;
        }

        private void WatchdogFired()
        {
        }

        public void AddHandler(string route, IHttpHandler handler)
        {
            // Registered routes are served only while the router's HandleRequest is the active
            // handler. A different delegate passed to Start takes over dispatching.
            this.router.Add(route, handler.HandleRequest);
        }


        public IWatchable<uint> Port
        {
            get
            {
                return this.portWatchable;
            }
        }

        public string GetUri(IEnumerable<string> path)
        {
            string? uri = this.framework.GetUri(path);
            // A null URI from the framework is turned into an empty string, so callers never
            // receive null.
            return uri != null ? uri : string.Empty;
        }

        public IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics()
        {
            return this.framework.GetTcpDiagnostics();
        }

        public void SetPort(uint value)
        {
            // The framework is updated before the watchable, so anything watching Port sees a port
            // the framework already uses.
            if (this.framework != null)
            {
                this.framework.Port = value;
            }
            this.portWatchable.Update(value);
        }

        public void Start(Func<IHttpEnvironment, Task> handler)
        {
            lock (lockObject)
            {
                log.Write("Start SupportHttpServer on port: " + framework.Port.ToString());
                // Start is allowed only while the handler is unset or still the default router
                // delegate. The cast turns the method group into a delegate so equality compares
                // target and method.
                Do.Assert(this.handler == null || this.handler == (Func<IHttpEnvironment, Task>)this.router.HandleRequest);
                this.handler = handler;
                this.framework.Start();
                this.watchdog.Start();
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                this.watchdog.Stop();
                this.framework.Dispose();
                log.Write("Stop SupportHttpServer");
            }
        }

        public SupportHttpServer(
            IWatchableThread thread,
            IStoreReader<AppState> store,
            ILog log,
            IHttpFramework framework,
            IHttpRouterFactory routerFactory,
            IHttpWatchdog watchdog)
        {
            this.lockObject = new object();
            this.disposed = false;
            this.watchableThread = thread;
            this.adapter = store.Watch(state => state.Adapter);
            this.portWatchable = new Watchable<uint>(watchableThread, "SupportHttpServer", kDefaultPort);

            // setup the router
            this.router = routerFactory.Create();
            // Each store state is mapped to a SettingsState, and its HttpServerPort is applied
            // through SetPort on the watchable thread. The port watchable was created on that
            // thread.
            this.storeSubscription = store.Watch(state => new SettingsState(state.Settings))
                .Subscribe(state =>
                {
                    watchableThread.Schedule(() =>
                    {
                        this.SetPort(state.HttpServerPort);
                    });
                });

            handler = router.HandleRequest;

            // setup the framework
            this.log = log;
            this.framework = framework;
            // Sets both the framework and the port watchable to 4001 until a settings value
            // arrives.
            this.SetPort(kDefaultPort);
            this.framework.MaxHttpConnections = kMaxHttpConnections;

            // Periodically check to see whether the framework address and the current_adapter are still consistent.
            this.watchdog = watchdog;
            this.watchdog.Attach(this.WatchdogFired);

            // Registration is deferred to the watchable thread. The disposed check skips it when
            // Dispose has already run before the callback executes.
            watchableThread.Schedule(() =>
            {
                if (!this.disposed)
                {
                    this.adapter.AddWatcher(this);
                }
            });
        }

        public void ItemOpen(string id, IAdapter value)
        {
            this.log.Write("ItemOpen Address: {0} -> {1}", this.framework.Address, value.Address);
            // The framework is bound to the adapter's address on open and on every update.
            // ItemClose only logs, so the last address stays in place.
            this.framework.Address = value.Address;
        }

        public void ItemUpdate(string id, IAdapter value, IAdapter previousValue)
        {
            this.log.Write("ItemUpdate Address: {0} -> {1}", this.framework.Address, value.Address);
            this.framework.Address = value.Address;
        }

        public void ItemClose(string id, IAdapter value)
        {
            this.log.Write("ItemClose Address: {0} -> {1}", this.framework.Address, value.Address);
        }


        // IDisposable
        //
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before the teardown below, so a still-pending AddWatcher callback from the
                // constructor sees it and does nothing.
                this.disposed = true;

                // The adapter watcher and port watchable belong to the watchable thread, so they
                // are removed and disposed through it. The subscription, watchdog and framework
                // are disposed directly afterwards.
                this.watchableThread.Execute(new Action(() =>
                {
                    this.adapter.RemoveWatcher(this);
                    this.portWatchable.Dispose();
                }));

                this.storeSubscription.Dispose();
                this.watchdog.Dispose();
                this.framework.Dispose();
            }
        }
    }
}
