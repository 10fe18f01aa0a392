using System;

namespace cyneLix
{
    /// <summary>
    /// Polls the newsfeed: Start and Stop the timed checks, or Check at once.
    /// </summary>
    public interface INewsfeedChecker : IDisposable
    {
        void Check();
        void Start();
        void Stop();
    }
}
