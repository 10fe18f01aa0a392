/*
 * Exposes gateway settings by forwarding every member to the wrapped ISupportGatewayServer; it
 * keeps no state beyond that reference.
 */
using CyreTro.Os.Support;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class GatewayServer : IGatewayServer
    {
        private readonly ISupportGatewayServer iSupport;

        public GatewayServer(ISupportGatewayServer aSupport)
        {
            iSupport = aSupport;
        }

        /// <summary>
        /// Returns the support object's watchable itself rather than a snapshot of its value.
        /// </summary>
        public IWatchable<bool> Enabled
        {
            get
            {
                return iSupport.Enabled;
            }
        }

        public void SetEnabled(bool aValue)
        {
            iSupport.SetEnabled(aValue);
        }

        public string Port
        {
            get
            {
                return iSupport.Port;
            }
        }

        public string Path
        {
            get
            {
                return iSupport.Path;
            }
        }
    }
}
