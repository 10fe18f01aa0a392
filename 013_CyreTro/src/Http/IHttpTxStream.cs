/*
 * A contract for the sending side: writing byte ranges, flushing and closing.
 */
namespace CyreTro.Http
{
    public interface IHttpTxStream
    {
        void StreamClose();

        void StreamFlush();

        void StreamWrite(byte[] aBuffer, int aOffset, int aCount);
    }
}
