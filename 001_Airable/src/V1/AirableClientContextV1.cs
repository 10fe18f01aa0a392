/*
 * Supplies the V1 protocol behaviour that an AirableClient delegates to: building search URLs,
 * logging in, and turning the service-details response into client state. Login posts the username
 * and password as a form to the client's login endpoint through ClientInstance.MakeRequest, then
 * OnTaskComplete inspects the returned object and pushes endpoints and a state into
 * ClientInstance, and the final bool is read back from that state. ClientInstance must be assigned
 * before Login or OnTaskComplete runs, since both dereference it. OAuth login URLs and redirect
 * parsing are not available in this version and throw NotSupportedException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

using Airable.V1.Objects;

namespace Airable.V1
{
    internal class AirableClientContextV1 : IAirableClientContext
    {
        /// <summary>
        /// Back-reference to the owning client; Login and OnTaskComplete read its state, endpoints,
        /// service id and cancellation token and write results back through it.
        /// </summary>
        public AirableClient ClientInstance { get; set; }

        /// <summary>
        /// Maps the category to the V1 't' value and appends the URL-escaped query, so endpoint
        /// "/search", query "a b" and Track give "/search?q=a%20b&amp;t=tracks". The endpoint is
        /// expected to carry no query string of its own, because "?q=" is appended directly.
        /// </summary>
        public string BuildSearchQuery(string searchEndpoint, string searchQuery, EAirableSearchCategory category)
        {
            string searchType;

            switch (category)
            {
                case EAirableSearchCategory.Album:
                    searchType = "albums";
                    break;
                case EAirableSearchCategory.Artist:
                    searchType = "artists";
                    break;
                case EAirableSearchCategory.Playlist:
                    searchType = "playlists";
                    break;
                case EAirableSearchCategory.Track:
                    searchType = "tracks";
                    break;
                case EAirableSearchCategory.Radio:
                    searchType = "radios";
                    break;
                // Any category not listed leaves searchType null, which the check below turns into
                // NotSupportedException naming the category.
                default:
                    searchType = null;
                    break;
            }

            if (string.IsNullOrEmpty(searchType))
            {
                throw new NotSupportedException(string.Format("The given search category ({0}) is not supported with V1 clients.", category));
            }

            return searchEndpoint +
                "?q=" + Uri.EscapeDataString(searchQuery) + 
                "&t=" + searchType;
        }

        public Task<bool> Login(string username, string password)
        {
            // Returns at once when already logged in, so no second login POST is sent.
            if (ClientInstance.CurrentState == EAirableServiceState.LoggedIn)
            {
                return Task.FromResult(true);
            }

            Do.Assert(!string.IsNullOrEmpty(ClientInstance.LoginEndpoint), "No login endpoint.");

            // Login like this...
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                ClientInstance.LoginEndpoint);

            request.Content = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("username", username),
                new System.Collections.Generic.KeyValuePair<string, string>("password", password)
            });

            // The first continuation runs OnTaskComplete, which sets the client state from the
            // response; the second turns the chain into a bool that is true only when the state
            // ended as LoggedIn. Both run synchronously on the completing thread, so the state is
            // read right after OnTaskComplete has written it.
            var task = ClientInstance
                .MakeRequest(request)
                .ContinueWith(OnTaskComplete, ClientInstance.CancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
                .ContinueWith<bool>(t => t.IsCompleted && ClientInstance.CurrentState == EAirableServiceState.LoggedIn, TaskContinuationOptions.ExecuteSynchronously);

            return task;
        }

        /// <summary>
        /// Handles the service-details response. A cancelled task changes nothing; a fault logs and
        /// sets RefreshFailed; a root listing for this service publishes its endpoints and sets
        /// LoggedIn; a root listing for another service triggers Refresh; a "message" object sets
        /// InvalidDetails; any other object clears the endpoints and sets RefreshFailed.
        /// </summary>
        public void OnTaskComplete(Task<IAirableObject> refreshTask)
        {
            if (refreshTask.IsCanceled)
            {
                return;
            }

            if (refreshTask.IsFaulted)
            {
                var ex = refreshTask.Exception.GetBaseException();
                ClientInstance.Log(nameof(OnTaskComplete), "Failed to fetch service details.", ex);
                ClientInstance.UpdateClientState(EAirableServiceState.RefreshFailed);
                return;
            }

            var request = refreshTask.Result;

            if (Objects.Listing.IsRootListing(request))
            {
                if (request.ServiceId == ClientInstance.ServiceId)
                {
                    // The first UpdateEndpoints argument is passed empty; the V1 details supply
                    // the logout and search endpoints, the current username and the root browse
                    // tree.
                    var details = AirableServiceDetailsV1.FromListing((Objects.Listing)request);
                    ClientInstance.UpdateEndpoints(string.Empty, details.LogoutEndpoint, details.SearchEndpoint, details.CurrentUsername, details.RootBrowseTree);
                    ClientInstance.UpdateClientState(EAirableServiceState.LoggedIn);
                }
                else
                {
                    // A root listing carrying a different service id is not accepted, so the
                    // details are fetched again through Refresh instead of changing state here.
                    ClientInstance.Refresh();
                }
            }
            else if (request.ItemType == "message")
            {
                // The cast relies on objects with item type "message" being deserialised as
                // Objects.Message; any other class would throw InvalidCastException.
                var message = (Objects.Message)request;
                ClientInstance.Log(nameof(OnTaskComplete), $"Recieved 'message' object when fetching service details. Message: {message.Description}", null);
                ClientInstance.UpdateClientState(EAirableServiceState.InvalidDetails);
            }
            else
            {
                ClientInstance.Log(nameof(OnTaskComplete), $"Recieved unknown object type when fetching service details. Service: {request.ServiceId}, Type: {request.ItemType}, Id: {request.ItemId}", null);
                // Every endpoint, the username and the browse tree are reset so values from an
                // earlier successful refresh do not remain alongside the failed state.
                ClientInstance.UpdateEndpoints(string.Empty, string.Empty, string.Empty, string.Empty, Array.Empty<AirableObject>());
                ClientInstance.UpdateClientState(EAirableServiceState.RefreshFailed);
            }
        }

        public Task<string> GetOAuthLoginUrl()
        {
            throw new NotSupportedException($"Not supported in Airable V1 API");
        }

        public bool TryParseRedirectUrl(Uri uri)
        {
            throw new NotSupportedException($"Not supported in Airable V1 API");
        }
    }
}
