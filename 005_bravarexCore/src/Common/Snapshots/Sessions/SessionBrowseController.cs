using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions
{
  internal class SessionBrowseController : SessionController
  {
    private readonly string cacheId;
    private readonly IMediaDatum mediaDatum;

    public override string CacheId { get => cacheId; }

    public override void FetchSnapshotFrom(IMediaEndpointSession session, System.Action onSnapshotFetched)
    {
      // The third argument passes false to Browse for every fetch.
      session.Browse(mediaDatum, onSnapshotFetched, false);
    }
  }
}
