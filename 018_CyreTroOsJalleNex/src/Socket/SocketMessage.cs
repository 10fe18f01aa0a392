/*
 * Holds one socket message: a type name, JSON payload and metadata, and an error flag.
 */
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketMessage : ISocketMessage
    {
        public string Type { get; set; }

        public JObject Payload { get; set; }

        public JObject Meta { get; set; }

        public bool Error { get; set; }
    }
}
