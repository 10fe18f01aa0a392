/*
 * Session contract whose browse, link, list and search calls return nothing and report only
 * through callbacks: a success callback that receives a watchable snapshot of media datums, and an
 * error callback that receives an AggregateException.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IRecoverableSession
    {
        void Browse(IMediaDatum datum, Action<IWatchableSnapshot<IMediaDatum>> action, Action<AggregateException> onErrorCallback);
        void Link(ITag tag, String value, Action<IWatchableSnapshot<IMediaDatum>> action, Action<AggregateException> onErrorCallback);
        void List(ITag tag, Action<IWatchableSnapshot<IMediaDatum>> action, Action<AggregateException> onErrorCallback);
        void Search(ITag tag, String value, Action<IWatchableSnapshot<IMediaDatum>> action, Action<AggregateException> onErrorCallback);
        /// <summary>
        /// This Search overload takes only the value, while the overload above also takes a tag.
        /// </summary>
        void Search(String value, Action<IWatchableSnapshot<IMediaDatum>> action, Action<AggregateException> onErrorCallback);
    }
}
