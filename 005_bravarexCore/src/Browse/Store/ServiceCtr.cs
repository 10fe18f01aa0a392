/*
 * Factory delegate that builds an owned streaming service for a given room.
 */
using CyreTro.Os.App;
using StreamingService;

namespace bravarex.Core.Browse.Store
{
    internal delegate IOwnedStreamingService ServiceCtr(IStandardRoom room);
}
