/*
 * Runs an OAuth device-authorization login against a REST service and keeps its tokens fresh.
 * BeginLimitedInputFlow obtains a device code, PollForToken is then called with that code until
 * the user has confirmed, FetchAccessToken swaps a refresh token for a new token, and
 * GetUsernameForToken reads the user's email. Each public method builds a request, sends it
 * through the one RestApi made in the constructor, and passes the raw response to a continuation
 * that rethrows a fault's base exception and otherwise hands the body to a parser. Every parser
 * goes through ParseResponse, which loads the body as a JObject and applies a lambda; the polling
 * parser turns OAuth error codes into instructions, while the others throw OAuthResponseError.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;

namespace StreamingService.CloudPlaylist
{
    using OAuth = CyreTro.MediaEndpoint.Support.OAuth;

    /// <summary>
    /// Read-only holder for the device authorization reply, filled once by
    /// ParseLimitedInputFlowResponse from the JSON fields device_code, user_code, verification_uri,
    /// verification_uri_complete, expires_in and interval.
    /// </summary>
    public class CloudPlaylistLimitedInputFlowResponse: ILimitedInputFlowResponse
    {
        public CloudPlaylistLimitedInputFlowResponse(string deviceCode, string userAuthCode, string verificationUrl, string verificationUrlWithAutoComplete, uint expiresIn, uint suggestedPollFrequency)
        {
            DeviceCode = deviceCode;
            UserAuthCode = userAuthCode;
            VerificationUrl = verificationUrlWithAutoComplete;
            VerificationUrlWithAutoComplete = verificationUrlWithAutoComplete;
            ExpiresIn = expiresIn;
            SuggestedPollFrequency = suggestedPollFrequency;
        }

        public string DeviceCode { get; }
        public string UserAuthCode { get; }
        public string VerificationUrl { get; }
        public string VerificationUrlWithAutoComplete { get; }
        public uint ExpiresIn { get; }
        public uint SuggestedPollFrequency { get; }
    }

    public class CloudPlaylistOAuthHandler : IOAuthLoginHandler
    {
        /// <summary>
        /// The client id and space-joined scope string, built once per handler and sent with the
        /// device, token and refresh requests.
        /// </summary>
        public class Options
        {
            public Options(string clientId, string scope)
            {
                ClientId = clientId;
                Scope = scope;
            }

            public string ClientId { get; }
            public string Scope { get; }
        }

        /// <summary>
        /// Created once in the constructor with baseUri, so every request below names only a
        /// relative path such as "auth/connect/token".
        /// </summary>
        private readonly IRestApi restApi;
        private readonly Options options;

        public CloudPlaylistOAuthHandler(ILog log, IHttpClientFactory httpClientFactory, string baseUri, string serviceId, string clientId, string[] scopes)
        {
            restApi = new RestApi(baseUri, log, serviceId, httpClientFactory.CreateClient());
            // OAuth expects one space-separated scope parameter, so a scopes array of {"read",
            // "write"} becomes "read write".
            options = new Options(clientId, string.Join(" ", scopes));
        }

        /// <summary>
        /// Builds the refresh request through the shared OAuth helper, passing null as its fourth
        /// argument, and parses the reply as a full token.
        /// </summary>
        public Task<OAuthToken> FetchAccessToken(string refreshToken, CancellationToken cancellationToken)
        {
            var request = OAuth.ConstructRefreshRequest("auth/connect/token", refreshToken, options.ClientId, null, options.Scope);

            return restApi.ExecuteRaw(request, cancellationToken, checkResponseStatus: true)
                   .ContinueWith(t =>
                {
                    // Rethrowing the base exception means callers see the underlying error rather
                    // than an AggregateException wrapper.
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    // The caller's token and NotOnCanceled skip this parse if cancellation comes
                    // first, so the returned task ends cancelled instead of reading a result.
                    return ParseTokenResponse(t.Result);
                },
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Sends the access token as a Bearer Authorization header and returns the "email" field of
        /// the userinfo reply as the user name.
        /// </summary>
        public Task<string> GetUsernameForToken(string accessToken, CancellationToken cancellationToken)
        {
            string userAuth = $"Bearer {accessToken}";
            var request = RestRequest.Post().WithUrl("auth/connect/userinfo").AddHeader("Authorization", userAuth);

            return restApi.ExecuteRaw(request, cancellationToken, checkResponseStatus: true)
                   .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    return ParseUserInfoResponse(t.Result);
                },
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        public Task<string> GetLoginUrl()
        {
            return Task.FromResult("");
        }

        /// <summary>
        /// Starts the device flow by posting only the client id; the device code in the result is
        /// what PollForToken needs later.
        /// </summary>
        public Task<ILimitedInputFlowResponse> BeginLimitedInputFlow(CancellationToken cancellationToken)
        {
            var request = RestRequest.Post().WithUrl("auth/connect/deviceauthorization").AddToRequestBody("client_id", options.ClientId);

            return restApi.ExecuteRaw(request, cancellationToken, checkResponseStatus: true)
                   .ContinueWith(t =>
                   {
                       if (t.IsFaulted)
                       {
                           throw t.Exception.GetBaseException();
                       }

                       return ParseLimitedInputFlowResponse(t.Result);
                   });
        }

        public bool TryParseRedirectUrl(Uri uri, out string loginCode)
        {
            loginCode = string.Empty;
            return false;
        }

        /// <summary>
        /// Exchanges a login code for a token, posting client id, code and scope as body fields.
        /// </summary>
        public Task<OAuthToken> GetInitialToken(string loginCode, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                                     .WithUrl("auth/connect/token")
                                     .AddToRequestBody("client_id", options.ClientId)
                                     .AddToRequestBody("code", loginCode)
                                     .AddToRequestBody("scope", options.Scope);

            // Unlike refresh and userinfo, the initial and polling token requests go out with
            // checkResponseStatus set to false.
            return restApi.ExecuteRaw(request, cancellationToken, checkResponseStatus: false)
                   .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            throw t.Exception.GetBaseException();
                        }

                        return ParseTokenResponse(t.Result);
                    },
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
        }

        /// <summary>
        /// Returns PollAgain or SlowDown while the user has not yet confirmed, Complete with a
        /// token once they have, and Failed for any other OAuth error.
        /// </summary>
        public Task<(OAuth.EPollingInstruction, OAuthToken)> PollForToken(string deviceCode, CancellationToken cancellationToken)
        {
            // The deviceCode passed here comes from a CloudPlaylistLimitedInputFlowResponse
            // returned by BeginLimitedInputFlow.
            var request = OAuth.ConstructLimitedInputFlowPollRequest("auth/connect/token", options.ClientId, null, options.Scope, deviceCode);

            return restApi.ExecuteRaw(request, cancellationToken, checkResponseStatus: false)
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            throw t.Exception.GetBaseException();
                        }

                        // Because the status is not checked, an error reply still arrives here as
                        // a body, letting ParsePollingResponse read "authorization_pending" or
                        // "slow_down" instead of seeing a fault.
                        return ParsePollingResponse(t.Result);
                    },
                    cancellationToken);
        }

        /// <summary>
        /// An error object becomes an OAuthResponseError carrying the code, description and raw
        /// JSON. Otherwise the three token fields are read, and with Json.NET's Value a missing
        /// refresh_token reads as null and a missing expires_in as 0.
        /// </summary>
        private OAuthToken ParseTokenResponse(IRawRestResponse response)
        {
            Func<JObject, OAuthToken> jsonDeserialiser = (JObject json) =>
            {
                if (OAuth.IsErrorResponse(json))
                {
                    string error = json.Value<string>("error");
                    string errorDescription = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, errorDescription, json.ToString());
                }

                string accessToken = json.Value<string>("access_token");
                string refreshToken = json.Value<string>("refresh_token");
                uint expiresIn = json.Value<uint>("expires_in");
                return new OAuthToken(accessToken, expiresIn, refreshToken);
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        private ILimitedInputFlowResponse ParseLimitedInputFlowResponse(IRawRestResponse response)
        {
            Func<JObject, ILimitedInputFlowResponse> jsonDeserialiser = (JObject json) =>
            {
                if (OAuth.IsErrorResponse(json))
                {
                    string error = json.Value<string>("error");
                    string errorDescription = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, errorDescription, json.ToString());
                }

                string deviceCode = json.Value<string>("device_code");
                string userCode = json.Value<string>("user_code");
                string verificationUrl = json.Value<string>("verification_uri");
                string verificationUrlWithAutocomplete = json.Value<string>("verification_uri_complete");
                uint expiresIn = json.Value<uint>("expires_in");
                uint pollInterval = json.Value<uint>("interval");
                return new CloudPlaylistLimitedInputFlowResponse(deviceCode, userCode, verificationUrl, verificationUrlWithAutocomplete, expiresIn, pollInterval);
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        /// <summary>
        /// Maps the error code to an instruction: "authorization_pending" gives PollAgain,
        /// "slow_down" gives SlowDown, and any other code gives Failed; each of these carries a
        /// null token. A reply without an error gives Complete with a token built like
        /// ParseTokenResponse's.
        /// </summary>
        private (OAuth.EPollingInstruction, OAuthToken) ParsePollingResponse(IRawRestResponse response)
        {
            Func<JObject, (OAuth.EPollingInstruction, OAuthToken)> jsonDeserialiser = (JObject json) =>
            {
                if (OAuth.IsErrorResponse(json))
                {
                    var error = json.Value<string>("error");
                    var errorDescription = json.Value<string>("error_description");

                    if (error == "authorization_pending")
                    {
                        return (OAuth.EPollingInstruction.PollAgain, null);
                    }
                    if (error == "slow_down")
                    {
                        return (OAuth.EPollingInstruction.SlowDown, null);
                    }
                    return (OAuth.EPollingInstruction.Failed, null);
                }

                string accessToken = json.Value<string>("access_token");
                string refreshToken = json.Value<string>("refresh_token");
                uint expiresIn = json.Value<uint>("expires_in");
                OAuthToken token = new OAuthToken(accessToken, expiresIn, refreshToken);
                return (OAuth.EPollingInstruction.Complete, token);
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        /// <summary>
        /// Rejects error objects like the token parser does and otherwise returns the "email"
        /// value, which is null when the field is absent.
        /// </summary>
        private string ParseUserInfoResponse(IRawRestResponse response)
        {
            Func<JObject, string> jsonDeserialiser = (JObject json) =>
            {
                if (OAuth.IsErrorResponse(json))
                {
                    string error = json.Value<string>("error");
                    string errorDescription = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, errorDescription, json.ToString());
                }

                return json.Value<string>("email");
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        /// <summary>
        /// Reads the whole body into a string and parses it as one JSON object; a body that is
        /// empty or is not a JSON object makes JObject.Load throw. The using blocks dispose the
        /// response body stream once parsing ends.
        /// </summary>
        private T ParseResponse<T>(IRawRestResponse response, Func<JObject, T> jsonDeserialiser)
        {
            using (Stream stream = response.Body)
            using (var streamReader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(new StringReader(streamReader.ReadToEnd())))
            {
                JObject responseJson = JObject.Load(jsonReader);
                return jsonDeserialiser(responseJson);
            }
        }
    }
}
