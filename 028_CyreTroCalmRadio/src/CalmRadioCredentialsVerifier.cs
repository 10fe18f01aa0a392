/*
 * Checks a username and password by asking for a session token, with both sent as query
 * parameters. It answers true only when the JSON reply holds a token member. Any exception,
 * including a cancellation through Dispose, is logged by its base exception and answered false.
 * The verifier owns its RestApi, built on a new client from the factory, and one cancellation
 * source shared by every call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;
using meldaTo;
using Newtonsoft.Json.Linq;

namespace CyreTro.CalmRadio
{
    /// <summary>
    /// Checks a username and password by asking the API for a session token; any failure counts as refused.
    /// </summary>
    public class CalmRadioCredentialsVerifier : ICredentialsVerifier
    {
        private readonly ILog iLog;
        private readonly RestApi iRestApi;
        private readonly CancellationTokenSource iCancellationTokenSource = new CancellationTokenSource();

        public CalmRadioCredentialsVerifier(IHttpClientFactory aHttpClientFactory, string aBaseUri, ILog aLog)
        {
            iLog = aLog;
            iRestApi = new RestApi(aBaseUri, aLog, "CalmRadio", aHttpClientFactory.CreateClient());
        }

        public async Task<bool> Verify(string username, string password)
        {
            try
            {
                var request = RestRequest.Get().WithUrl("get_token").AddQueryString("username", username).AddQueryString("password", password);
                var response = await iRestApi.Execute<JObject>(request, iCancellationTokenSource.Token);
                return response.Data?["token"] != null;
            }
            catch (Exception e)
            {
                iLog.With(nameof(CalmRadioCredentialsVerifier), nameof(Verify)).Write("Failed to verify CalmRadio credentials", e.GetBaseException());
                return false;
            }
        }

        public void Dispose()
        {
            // Cancelling before disposing ends any pending Verify, which then answers false.
            // Disposing the source first would make Cancel throw.
            iCancellationTokenSource.Cancel();
            iRestApi.Dispose();
            iCancellationTokenSource.Dispose();
        }
    }
}
