using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketMessageFactory : ISocketMessageFactory
    {
        /// <summary>
        /// Deserialize a message from the Homestead socket.
        /// </summary>
        /// <param name="message">JSON message</param>
        public ISocketMessage Create(string message)
        {
            // Returns null when the message is the JSON literal null; malformed JSON throws a
            // JsonException.
            return JsonConvert.DeserializeObject<SocketMessage>(message);
        }
    }
}
