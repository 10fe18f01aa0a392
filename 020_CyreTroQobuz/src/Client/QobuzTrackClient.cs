/*
 * Track search. Each call builds a catalog/search GET with type tracks, without an authentication
 * check, and returns a snapshot of the SearchResult's Tracks fragment.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
	internal class QobuzTrackClient : QobuzClient, IQobuzTrackClient
	{
		public QobuzTrackClient(QobuzSession aQobuzSession) : 
			base(aQobuzSession)
		{
		}

		public Task<ISnapshot<ITrack>> SearchTracks(string query, CancellationToken cancellationToken)
		{
			return GetSnapshot<SearchResult, Track, ITrack>(() => RestRequest.Get()
				.WithUrl("catalog/search")
				.AddQueryString("query", query)
				.AddQueryString("type", "tracks"),
				aSearchResult => aSearchResult.Tracks,
				cancellationToken);
		}
	}
}
