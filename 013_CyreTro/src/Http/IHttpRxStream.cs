/*
 * A contract for a receive-side stream that can be told to close.
 */
namespace CyreTro.Http
{
    interface IHttpRxStream
    {
        void StreamClose();
    }
}
