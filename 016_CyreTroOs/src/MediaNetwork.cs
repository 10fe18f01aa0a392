/*
 * Exposes the media network's adapter, subnets and HTTP port by forwarding each member to the
 * wrapped ISupportMediaNetwork, so the watchables returned are the support object's own.
 */
using CyreTro.Os.Support;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace CyreTro.Os
{
    public class MediaNetwork : IMediaNetwork
    {
        private readonly ISupportMediaNetwork iHandler;

        public MediaNetwork(ISupportMediaNetwork aHandler)
        {
            iHandler = aHandler;
        }

        public IWatchable<IAdapter> Adapter
        {
            get
            {
                return iHandler.Adapter;
            }
        }

        public IWatchable<IEnumerable<ISubnet>> Subnets
        {
            get
            {
                return iHandler.Subnets;
            }
        }

        public IWatchable<uint> HttpPort
        {
            get
            {
                return iHandler.HttpPort;
            }
        }

        /// <summary>
        /// Setting the port and the user agent is delegated as well; no value is checked here.
        /// </summary>
        public void SetHttpPort(uint aValue)
        {
            iHandler.SetHttpPort(aValue);
        }

        public void SetHttpUserAgent(string aValue)
        {
            iHandler.SetHttpUserAgent(aValue);
        }
    }
}
