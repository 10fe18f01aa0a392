/*
 * Declares what the host hands the OS layer. System update and update-info calls answer with JSON
 * values, and the watchdog hook takes a type string. Exceptions are reported with key-value data,
 * and there are data and app root paths. Factories are supplied for HTTP frameworks, HTTP
 * watchdogs and TCP servers. The HTTP and UPnP servers are reached through MediaNetwork.
 */
using System;
using System.Collections.Generic;

using CyreTro.Http;
using CyreTro.Os.App;
using CyreTro.Tcp;
using CyreTro.Xen;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// What the host application gives the OS layer: update hooks, tracking, storage and network services.
    /// </summary>
    public interface ISupport
    {
        JsonValue SystemUpdate();
        JsonValue SystemUpdateInfo();
        void WatchdogFired(string aType);
        IImagingHelper ImagingHelper { get; }
        void Track(string aId, IDictionary<string, string> aData);
        /// <summary>
        /// This overload sends one key and value, where the one above it takes a whole dictionary.
        /// </summary>
        void Track(string aId, string aKey, string aValue);
        void Report(Exception aException, Dictionary<string, string> aData);
        string DataRoot { get; }
        IFileSystem FileSystem { get; }
        string AppRoot { get; }
        ILocalisedTextProvider LocalisedTextProvider { get; }
        ISupportMediaNetwork MediaNetwork { get; }
        IFolderWatcherManager FolderWatcherManager { get; }
        IHostServices HostServices { get; }
        IWatchableSetting<bool> EnableFolderWatching { get; }
        string MachineName { get; }
        IHttpFrameworkFactory HttpFrameworkFactory { get; }
        IHttpWatchdogFactory HttpWatchdogFactory { get; }
        ITcpServerFactory TcpServerFactory { get; }
    }
}
