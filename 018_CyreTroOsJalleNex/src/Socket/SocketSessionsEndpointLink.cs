/*
 * Maps one link in the connect response, its rel and href, onto Relation and Endpoint.
 */
using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Socket
{
    public sealed class SocketSessionsEndpointLink
    {
        [JsonProperty("rel")]
        public string Relation { get; set; }
        [JsonProperty("href")]
        public string Endpoint { get; set; }
    }
}
