/*
 * Provides the app's support services mostly by passing calls to injected collaborators: log calls
 * go to the logger's AppLog, thread calls go to the watchable thread, and tracking calls go to the
 * tracking manager. The constructor builds a SupportMediaNetwork from the logger's NetLog and the
 * connectivity-change stream. It also registers two watchers that copy each IP address and subnet
 * value from that network into the settings manager resolved from the MvvmCross container. Dispose
 * removes those watchers before disposing the media network. Suspend and Resume pass through to
 * the media network.
 */
#nullable enable

namespace bravarex.Core.Support
{
    using Microsoft.Maui.Networking;
    using MvvmCross;
    using CyreTro.Http;
    using CyreTro.Os.App;
    using CyreTro.Os.Support;
    using CyreTro.Xen;
    using meldaTo;

    using System.Collections.Generic;
    using System.Reactive;

    using bravarex.Core.Support.Analytics;

    /// <summary>
    ///     App specific implementation of CyreTro.Os.Support.ISupport
    /// </summary>
    public class SupportApp : IBravarexSupport
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;

        private readonly SupportMediaNetwork supportMediaNetwork;

        private readonly IFileSystem fileSystem;
        private readonly ITrackingManager trackingManager;

        private readonly string appRoot;
        private readonly string dataRoot;

        private readonly IHttpFrameworkFactory httpFrameworkFactory;
        private readonly IHttpWatchdogFactory httpWatchdogFactory;

        /// <summary>
        /// Subscription handles returned by CreateWatcher in the constructor. Dispose sets them to
        /// null, so a second Dispose call skips them through the null-conditional operator.
        /// </summary>
        private System.IDisposable? ipWatcher;
        private System.IDisposable? subnetWatcher;


        public SupportApp(IWatchableThread thread, Logger logger, IFileSystem fileSystem, string appRoot, string dataRoot, System.Version version, ISystemInfo systemInfo, IHttpFrameworkFactory httpFrameworkFactory, IHttpWatchdogFactory httpWatchdogFactory, ITrackingManager trackingManager, System.IObservable<EventPattern<ConnectivityChangedEventArgs>> networkChanged)
        {
            this.log = logger.AppLog;
            this.fileSystem = fileSystem;
            this.thread = thread;
            this.appRoot = appRoot;
            this.dataRoot = dataRoot;
            this.httpFrameworkFactory = httpFrameworkFactory;
            this.httpWatchdogFactory = httpWatchdogFactory;

            this.trackingManager = trackingManager;

            // The media network logs to the logger's NetLog, while this class logs to AppLog. The
            // media network is built here and owned by this object, which disposes it.
            supportMediaNetwork = new SupportMediaNetwork(thread, logger.NetLog, version, systemInfo, networkChanged);


            {
                // ISettingsManager must already be registered with the Mvx IoC container before
                // this constructor runs. The instance is captured by both lambdas, so every later
                // address or subnet change reaches that same settings manager.
                ISettingsManager settingsManager = Mvx.IoCProvider.Resolve<ISettingsManager>();
                ipWatcher = supportMediaNetwork.IPAddress.CreateWatcher(
                    ipAddress =>
                    {
                        settingsManager.SetIPAddress(ipAddress);
                    });
                subnetWatcher = supportMediaNetwork.Subnets.CreateWatcher(
                    subnets =>
                    {
                        settingsManager.SetSubnets(subnets);
                    });
            }
        }


        public void Dispose()
        {
            Dispose(true);
            // This is the standard dispose pattern. Suppressing finalization only matters if a
            // derived class adds a finalizer, since none is declared here.
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The watchers are disposed before the media network whose IPAddress and Subnets
                // watchables they observe. They are therefore detached while those watchables
                // still exist.
                this.subnetWatcher?.Dispose();
                this.subnetWatcher = null;
                this.ipWatcher?.Dispose();
                this.ipWatcher = null;

                this.supportMediaNetwork.Dispose();
            }
        }


        // IScriptApp methods
        public JsonValue SystemUpdate()
        {
            throw new System.NotImplementedException();
        }
        public JsonValue SystemUpdateInfo()
        {
            throw new System.NotImplementedException();
        }
        public void WatchdogFired(string aType)
        {
        }


        // ISupport methods
        public IImagingHelper? ImagingHelper
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Tracking is handed on unchanged to the injected ITrackingManager.
        /// </summary>
        public void Track(string id, IDictionary<string, string> data)
        {
            trackingManager.Track(id, data);
        }

        public void Track(string id, string key, string value)
        {
            // Wraps one key/value pair in a one-entry dictionary and calls the dictionary
            // overload. For example, Track("x", "k", "v") sends { k: v } to the tracking manager.
            Track(id, new Dictionary<string, string> { { key, value } });
        }

        public void Report(System.Exception aException, Dictionary<string, string> aData)
        {
        }

        public string DataRoot
        {
            get
            {
                return dataRoot;
            }
        }
        public IFileSystem FileSystem
        {
            get
            {
                return fileSystem;
            }
        }

        public string AppRoot
        {
            get
            {
                return appRoot;
            }
        }

        public ILocalisedTextProvider LocalisedTextProvider
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        public ISupportMediaNetwork MediaNetwork
        {
            get
            {
                return supportMediaNetwork;
            }
        }

        public IFolderWatcherManager? FolderWatcherManager
        {
            get
            {
                return null;
            }
        }

        public IHostServices? HostServices
        {
            get
            {
                return null;
            }
        }

        public IWatchableSetting<bool> EnableFolderWatching
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public string MachineName
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IHttpFrameworkFactory HttpFrameworkFactory
        {
            get
            {
                return httpFrameworkFactory;
            }
        }

        public IHttpWatchdogFactory HttpWatchdogFactory
        {
            get
            {
                return httpWatchdogFactory;
            }
        }

        public CyreTro.Tcp.ITcpServerFactory TcpServerFactory
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        // ILog methods
        public void Write(string aValue)
        {
            this.log.Write(aValue);
        }
        /// <summary>
        /// Returns the inner log's result, not this object. Writes made through the returned ILog
        /// therefore go straight to AppLog.
        /// </summary>
        public ILog With(string aKey, object aValue)
        {
            return (this.log.With(aKey, aValue));
        }
        public ILogPrepender LogPrepender { get { return this.log.LogPrepender; } }

        // IWatchableThread methods
        public void Assert()
        {
            // These three members pass straight to the injected watchable thread, so SupportApp
            // can be used wherever that thread's IWatchableThread behaviour is expected.
            this.thread.Assert();
        }
        public void Schedule(System.Action aAction)
        {
            this.thread.Schedule(aAction);
        }
        public void Execute(System.Action aAction)
        {
            this.thread.Execute(aAction);
        }

        public void Suspend()
        {
            // Prevent Media from searching for media servers and bootstrapping its media network
            this.supportMediaNetwork.Suspend();
        }
        public void Resume()
        {
            // Counterpart to Suspend, handing control of the media network's activity back to it.
            this.supportMediaNetwork.Resume();
        }
    }
}
