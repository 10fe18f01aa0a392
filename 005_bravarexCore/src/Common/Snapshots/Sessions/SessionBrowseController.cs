/*
 * Fetches snapshots by browsing one media datum on an endpoint. The session id joins the endpoint
 * id and the datum id with "~". string.Join treats a null datum id as empty, so endpoint E1 with
 * no datum gives "endpoint-session::E1~". The cache id is computed once in the constructor and
 * then stays fixed.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions
{
  internal class SessionBrowseController : SessionController
  {
    private readonly string cacheId;
    private readonly IMediaDatum mediaDatum;

    public SessionBrowseController(IMediaDatum datum, IUpdateableSessionModel<IMediaDatum> sessionModel, IProxyMediaEndpoint endpoint, string[] locale, System.Action<System.Exception> onErrorCallback, IWatchableThread thread)
      : base($"endpoint-session::{string.Join("~", endpoint.Id, datum?.Id)}", sessionModel, endpoint, locale, onErrorCallback, thread)
    {
      mediaDatum = datum;
      cacheId = new CacheIdFactory(endpoint, datum).GetId();
    }

    public override string CacheId { get => cacheId; }

    public override void FetchSnapshotFrom(IMediaEndpointSession session, System.Action onSnapshotFetched)
    {
      session.Browse(mediaDatum, onSnapshotFetched, false);
    }
  }
}
