/*
 * Declares a single parameterless Refresh call with no return value.
 */
namespace CyreTro.Os.App
{
    public interface IRefreshable
    {
        void Refresh();
    }
}
