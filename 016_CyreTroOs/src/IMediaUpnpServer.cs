using System;
using System.Collections.Generic;

using CyreTro.Os.App;
using CyreTro.Os.Support;

namespace CyreTro.Os
{
    /// <summary>
    /// The UPnP media server as the OS layer shows it.
    /// </summary>
    public interface IMediaUpnpServer
    {
        string Udn { get; }
        IEnumerable<string> IconPath { get; }
        IWatchable<string> Name { get; }
        void SetName(string aValue);
        void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler);
        void Stop();
    }
}
