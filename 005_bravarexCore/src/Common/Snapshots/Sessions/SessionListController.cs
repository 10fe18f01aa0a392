/*
 * Fetches snapshots by listing one tag on an endpoint. The session id joins the endpoint and tag
 * ids with "~", for example "endpoint-session::E1~T1". The tag is dereferenced there, so it must
 * not be null. The cache id is fixed at construction.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions
{
  internal class SessionListController : SessionController
  {
    private readonly ITag tag;
    private readonly string cacheId;

    public SessionListController(ITag tag, IUpdateableSessionModel<IMediaDatum> sessionModel, IProxyMediaEndpoint endpoint, string[] locale, System.Action<System.Exception> onErrorCallback, IWatchableThread thread)
      : base($"endpoint-session::{string.Join("~", endpoint.Id, tag.Id)}", sessionModel, endpoint, locale, onErrorCallback, thread)
    {
      this.tag = tag;
      cacheId = new CacheIdFactory(endpoint, tag).GetId();
    }

    public override string CacheId => cacheId;

    public override void FetchSnapshotFrom(IMediaEndpointSession session, System.Action onSnapshotFetched)
    {
      session.List(tag, onSnapshotFetched);
    }
  }
}
