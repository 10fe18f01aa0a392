/*
 * Line-based output sink that IShellHandler.Execute receives for its writes.
 */
using CyreTro.Os;

namespace CyreTro.Os.App
{
    public interface IShellWriter
    {
        void WriteLine(string aValue);
    }
}
