/*
 * Lets callers get their ClientWebSocket through Create instead of constructing it.
 */
using System.Net.WebSockets;

namespace CyreTro.Os.App.WebSockets
{
    public interface IClientWebSocketFactory
    {
        ClientWebSocket Create();
    }
}
