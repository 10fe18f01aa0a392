/*
 * Fetches snapshots that match a search term within a tag. The "Match" segment keeps its session
 * id, for example "endpoint-session::Match~E1~T1", apart from a list session on the same endpoint
 * and tag. The cache id depends on the search term, which can change.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.Sessions
{
  internal class SessionMatchController : SessionController
  {
    private readonly ITag tag;
    private readonly IProxyMediaEndpoint endpoint;
    private string currentSearchTerm;

    public SessionMatchController(ITag tag, IUpdateableSessionModel<IMediaDatum> sessionModel, IProxyMediaEndpoint endpoint, string[] locale, System.Action<System.Exception> onErrorCallback, IWatchableThread thread, string initialSearchText = null)
      : base($"endpoint-session::{string.Join("~", "Match", endpoint.Id, tag.Id)}", sessionModel, endpoint, locale, onErrorCallback, thread)
    {
      this.tag = tag;
      Do.Assert(endpoint != null, "Attempted to create a SessionMatchController when the endpoint provided was null");
      this.endpoint = endpoint;
      currentSearchTerm = string.Empty;
      currentSearchTerm = initialSearchText;
    }

    /// <summary>
    /// Rebuilt on every read, so after UpdateSearch it reflects the new term.
    /// </summary>
    public override string CacheId => new CacheIdFactory(endpoint.Id, tag, currentSearchTerm).GetId();

    public override void FetchSnapshotFrom(IMediaEndpointSession session, System.Action onSnapshotFetched)
    {
      // A null or empty term fetches nothing, and onSnapshotFetched is not called.
      if (!string.IsNullOrEmpty(currentSearchTerm))
        session.Match(tag, currentSearchTerm, onSnapshotFetched);
    }

    /// <summary>
    /// Replace the current search term and regenerate the snapshot
    /// </summary>
    /// <param name="newSearchTerm">New search term</param>
    /// <returns>Whether the search term was actually updated</returns>
    public bool UpdateSearch(string newSearchTerm)
    {
      if (newSearchTerm != currentSearchTerm)
      {
        // Set before GenerateSnapshot so that the cache id and any fetch that follows read the new
        // term.
        currentSearchTerm = newSearchTerm;
        GenerateSnapshot();
        return true;
      }

      return false;
    }
  }
}
