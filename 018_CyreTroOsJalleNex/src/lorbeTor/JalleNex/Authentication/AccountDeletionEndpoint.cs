/*
 * Deletes a user account by sending an authenticated HTTP DELETE to a URL built from the user
 * GUID, and reports the outcome as a boolean. Only 204 No Content counts as success. A 404 and any
 * other status are each logged with their own message and return false without throwing.
 */
namespace lorbeTor.JalleNex.Authentication
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    using ohApp = CyreTro.Os.App;

    public class AccountDeletionEndpoint
    {
        private readonly meldaTo.ILog log;
        private readonly ohApp.HttpClients.IHttpClientFactory httpClientFactory;
        /// <summary>
        /// String.Format places the userGUID argument at {0}.
        /// </summary>
        private const string endpointFormatString = "https://accounts.example/api/user-accounts/{0}";

        public AccountDeletionEndpoint(ohApp.HttpClients.IHttpClientFactory httpClientFactory, meldaTo.ILog log)
        {
            this.httpClientFactory = httpClientFactory;
            this.log = log;
        }

        public async Task<bool> DeleteAccount(string bearerToken, string userGUID, CancellationToken cancellationToken)
        {
            var client = this.httpClientFactory.CreateClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            
            // Cancellation and transport failures surface as exceptions from DeleteAsync, not as a
            // false result.
            var response = await client.DeleteAsync(String.Format(endpointFormatString, userGUID), cancellationToken);

            // A 200 OK also returns false, because only NoContent is checked.
            var deletionSuccess = response.StatusCode == HttpStatusCode.NoContent;
            if (deletionSuccess)
            {
                this.log.Write($"Peldevio Account successfully deleted");
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                this.log.Write($"Peldevio Account deletion failed - user GUID not recognised");
            }
            else
            {
                this.log.Write($"Peldevio Account deletion failed - {response.StatusCode}");
            }

            return deletionSuccess;
        }
    }
}
