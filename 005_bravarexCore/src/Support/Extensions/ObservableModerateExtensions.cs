using System.Reactive.Linq;

namespace bravarex.Core.Support.Extensions
{
    public static class ObservableModerateExtensions
    {
        /// <summary>
        /// Passes on a value only once the source has been quiet for the given time (the last value of each burst).
        /// </summary>
        public static IObservable<T> Moderate<T>(this IObservable<T> source, TimeSpan quietTime)
        {
            return source.Throttle(quietTime);
        }
    }
}
