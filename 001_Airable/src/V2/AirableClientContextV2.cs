// The V2 API's part of a client: a refresh answers with the service object, which the service's own context reads.
using System;
using System.Threading.Tasks;

namespace Airable.V2
{
    internal abstract class AirableClientContextV2 : IAirableClientContext
    {
        public AirableClient ClientInstance { get; set; }

        /// <summary>
        /// The search form's URL with the escaped query and the category, e.g. "...?q=cats&amp;type=album".
        /// </summary>
        public string BuildSearchQuery(string searchEndpoint, string searchQuery, EAirableSearchCategory category)
        {
            return searchEndpoint + "?q=" + Uri.EscapeDataString(searchQuery) + "&type=" + category.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// V2 services sign in through OAuth only.
        /// </summary>
        public Task<bool> Login(string username, string password)
        {
            throw new NotSupportedException("Not supported in Airable V2 API");
        }

        /// <summary>
        /// Cancellation leaves the state as it is; a fault or an empty reply sets RefreshFailed.
        /// </summary>
        public void OnTaskComplete(Task<IAirableObject> refreshTask)
        {
            if (refreshTask.IsCanceled)
            {
                return;
            }

            if (refreshTask.IsFaulted || refreshTask.Result == null)
            {
                ClientInstance.Log(nameof(OnTaskComplete), "Failed to fetch service details.", refreshTask.Exception?.GetBaseException());
                ClientInstance.UpdateClientState(EAirableServiceState.RefreshFailed);
                return;
            }

            // A reply that starts a refresh (Refreshing) leaves the state to it: the refresh sets Refreshing before it asks, and its
            // outcome may already be in.
            var state = ProcessServiceResponse(refreshTask.Result);
            if (state != EAirableServiceState.Refreshing)
            {
                ClientInstance.UpdateClientState(state);
            }
        }

        public virtual Task<string> GetOAuthLoginUrl()
        {
            throw new NotSupportedException("Not supported by this service");
        }

        public virtual bool TryParseRedirectUrl(Uri uri)
        {
            throw new NotSupportedException("Not supported by this service");
        }

        protected abstract EAirableServiceState ProcessServiceResponse(IAirableObject result);
    }
}
