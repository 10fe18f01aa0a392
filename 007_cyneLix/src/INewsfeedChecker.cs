using CyreTro.Os.App;

namespace cyneLix
{
    /// <summary>
    /// Polls the newsfeed: Start and Stop the timed checks, or Check at once.
    /// </summary>
    public interface INewsfeedChecker : IPoller
    {
    }
}
