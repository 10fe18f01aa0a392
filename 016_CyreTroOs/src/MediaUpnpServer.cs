/*
 * Fronts the UPnP server support object: name, UDN and icon path are forwarded, and Start adds the
 * presentation and property-server paths given at construction to the caller's arguments.
 */
using CyreTro.Os.Support;
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class MediaUpnpServer : IMediaUpnpServer
    {
        private readonly ISupportUpnpServer iHandler;
        private readonly string iPropertyServerPath;
        private readonly string presentationPath;

        public MediaUpnpServer(ISupportUpnpServer aHandler, string aPropertyServerPath, string presentationPath)
        {
            iHandler = aHandler;
            iPropertyServerPath = aPropertyServerPath;
            this.presentationPath = presentationPath;
        }

        public string Udn
        {
            get
            {
                return iHandler.Udn;
            }
        }

        public IEnumerable<string> IconPath
        {
            get
            {
                return iHandler.IconPath;
            }
        }

        public void SetName(string aValue)
        {
            iHandler.SetName(aValue);
        }

        public IWatchable<string> Name
        {
            get
            {
                return iHandler.Name;
            }
        }

        /// <summary>
        /// The two stored paths go last, presentation before property server, the reverse of the
        /// constructor's parameter order.
        /// </summary>
        public void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler)
        {
            iHandler.Start(aTagManager, aBrowsable, aUriHandler, presentationPath, iPropertyServerPath);
        }

        /// <summary>
        /// Forwarded directly; neither Start nor Stop keeps any state here.
        /// </summary>
        public void Stop()
        {
            iHandler.Stop();
        }
    }
}
