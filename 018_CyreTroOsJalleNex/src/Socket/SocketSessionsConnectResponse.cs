using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Socket
{
    // This class defines a deserialization strategy for the body the Socket.Sessions.Connect
    // endpoint returns.
    public sealed class SocketSessionsConnectResponse
    {
        /// <summary>
        /// Maps the JSON "links" array; null when the body has no "links".
        /// </summary>
        [JsonProperty("links")]
        public SocketSessionsEndpointLink[] Endpoints { get; set; }
    }
}
