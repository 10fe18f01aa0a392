/*
 * Builds a TcpServer from the given settings, passing the address on as its string form.
 */
using CyreTro.Os.App;

namespace CyreTro.Tcp
{
    public class TcpServerFactory : ITcpServerFactory
    {
        public ITcpServer Create(IPAddressPortable aAddress, uint aPort, uint aMaxConnections, ITcpSessionHandler aSessionHandler)
        {
            return new TcpServer(aAddress.ToString(), aPort, aMaxConnections, aSessionHandler);
        }
    }
}
