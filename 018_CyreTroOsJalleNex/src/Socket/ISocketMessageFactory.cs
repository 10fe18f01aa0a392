/*
 * Contract for turning a raw string into an ISocketMessage.
 */
namespace CyreTro.Os.JalleNex.Socket
{
    public interface ISocketMessageFactory
    {
        ISocketMessage Create(string message);
    }
}
