/*
 * Holds one WebSocket message: its type and its raw bytes.
 */
namespace CyreTro.Os.App.WebSockets
{
    public sealed class WebSocketMessage
    {
        public EWebSocketMessageType MessageType { get; set; }

        public byte[] Message { get; set; }
    }
}
