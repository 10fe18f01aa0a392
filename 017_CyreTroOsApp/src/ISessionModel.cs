/*
 * Exposes a watchable, never-null wrapper around a snapshot of T.
 */
namespace CyreTro.Os.App
{
    public interface ISessionModel<T>
    {
        IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot { get; }
    }
}
