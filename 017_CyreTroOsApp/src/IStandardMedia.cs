/*
 * Groups ordered music endpoints, one watchable music endpoint and unordered other endpoints, and
 * offers SetLocal, which takes a string id.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IStandardMedia
    {
        IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints { get; }
        IWatchable<IMusicEndpoint> MusicEndpoint { get; }
        IWatchableUnordered<IProxyMediaEndpoint> OtherEndpoints { get; }

        void SetLocal(String aId);
    }
}
