/*
 * Receives string results, one string for each call to Result.
 */
namespace CyreTro.Os.App
{
    public interface IResultAggregator
    {
        void Result(string aValue);
    }
}
