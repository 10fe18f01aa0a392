/*
 * Empty result for a successful session renewal; it carries no response fields.
 */
namespace CyreTro.Os.JalleNex.Socket
{
    public sealed class SocketSessionsRenewResponse
    {
    }
}
