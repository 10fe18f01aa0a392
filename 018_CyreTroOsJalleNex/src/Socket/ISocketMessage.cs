/*
 * Socket message shape: type name, JSON payload and meta, error flag.
 */
namespace CyreTro.Os.JalleNex.Socket
{
    using Newtonsoft.Json.Linq;

    public interface ISocketMessage
    {
        string Type { get; }
        JObject Payload { get; }
        JObject Meta { get; }
        bool Error { get; }
    }
}
