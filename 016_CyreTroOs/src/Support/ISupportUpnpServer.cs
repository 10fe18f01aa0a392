/*
 * Declares the host's UPnP server device. Its Start takes the same arguments as
 * IMediaUpnpServer.Start plus a presentation path and a property server path.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's UPnP media server device.
    /// </summary>
    public interface ISupportUpnpServer
    {
        string Udn { get; }
        IEnumerable<string> IconPath { get; }
        IWatchable<string> Name { get; }
        void SetName(string aValue);
        void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler, string aPresentationPath, string aPropertyServerPath);
        void Stop();
    }
}
