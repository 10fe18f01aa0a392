/*
 * Lists the signed-in user's purchased albums and tracks as snapshots. Both methods check
 * authentication first and let the request factory build each page's request.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
	internal class QobuzPurchaseClient : QobuzClient, IQobuzPurchaseClient
	{
		public QobuzPurchaseClient(QobuzSession aQobuzSession) : 
			base(aQobuzSession)
		{
		}

		public Task<ISnapshot<IAlbum>> GetPurchasedAlbums(CancellationToken cancellationToken)
		{
			CheckAuthentication();
			return GetSnapshot<PurchasedAlbumsResponse, Album, IAlbum>(requestFactory.GetUserPurchasedAlbums, d => d.Albums, cancellationToken);
		}

		public Task<ISnapshot<ITrack>> GetPurchasedTracks(CancellationToken cancellationToken)
		{
			CheckAuthentication();
			return GetSnapshot<PurchasedTracksResponse, Track, ITrack>(requestFactory.GetUserPurchasedTracks, d => d.Tracks, cancellationToken);
		}
	}
}
