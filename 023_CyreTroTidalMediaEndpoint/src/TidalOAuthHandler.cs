/*
 * Builds OAuth requests for the service's auth API and turns each JSON reply into a token,
 * device-flow details, a polling instruction or a username. Every request goes through Execute,
 * which reads the body and hands the parsed object to a per-call parse function. Most of those
 * functions call ThrowIfError before reading any fields. The browser flow runs GetLoginUrl, then
 * TryParseRedirectUrl on the URI the browser comes back to, then GetInitialToken with the code.
 * The device flow runs BeginLimitedInputFlow, then PollForToken until it stops asking for another
 * poll; FetchAccessToken renews a token from its refresh token.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json.Linq;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// The service's OAuth sign-in over its auth API: browser login with a redirect code, device-code login, token refresh
    /// and the username of a token. OAuth errors in a reply body are thrown as OAuthResponseError, except while polling.
    /// </summary>
    public class TidalOAuthHandler : IOAuthLoginHandler
    {
        /// <summary>
        /// The browser is sent to this absolute address, while the two paths below are relative
        /// ones handed to WithUrl on the rest API.
        /// </summary>
        private const string kLoginUri = "https://login.tidal.example/authorize";
        private const string kTokenPath = "oauth2/token";
        private const string kDeviceAuthorizationPath = "oauth2/device_authorization";

        /// <summary>
        /// Fixed settings read by every request; an empty ClientSecret is left out of the code
        /// exchange.
        /// </summary>
        public class Options
        {
            public Options(string clientId, string clientSecret, string scope, string loginRedirect)
            {
                ClientId = clientId;
                ClientSecret = clientSecret;
                Scope = scope;
                LoginRedirect = loginRedirect;
            }

            public string ClientId { get; }
            public string ClientSecret { get; }
            public string Scope { get; }
            public string LoginRedirect { get; }
        }

        private readonly IRestApi restApi;
        private readonly Options options;

        public TidalOAuthHandler(IRestApi restApi, Options options)
        {
            this.restApi = restApi;
            this.options = options;
        }

        public Task<string> GetLoginUrl()
        {
            // The result is ready at once; client id and redirect are escaped for the query
            // string, and scope goes in as given.
            return Task.FromResult($"{kLoginUri}?response_type=code&client_id={Uri.EscapeDataString(options.ClientId)}" +
                $"&redirect_uri={Uri.EscapeDataString(options.LoginRedirect)}&scope={options.Scope}");
        }

        /// <summary>
        /// Only a URI that goes back to the login redirect and carries a code gives one.
        /// </summary>
        public bool TryParseRedirectUrl(Uri uri, out string loginCode)
        {
            loginCode = null;
            // GetLeftPart drops query and fragment, so a redirect ending in ?code=abc is compared
            // by scheme, host and path alone, ignoring case.
            if (!uri.GetLeftPart(UriPartial.Path).Equals(options.LoginRedirect, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // A missing code leaves loginCode null, and an empty one also returns false.
            CyreTro.Os.App.Lri.ParseQuery(uri.Query).TryGetValue(OAuth.Parameters.kParameterInitialCode, out loginCode);
            return !string.IsNullOrEmpty(loginCode);
        }

        public Task<OAuthToken> GetInitialToken(string loginCode, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post().WithUrl(kTokenPath)
                .AddToRequestBody(OAuth.Parameters.kParameterGrantType, OAuth.Parameters.kGrantTypeAuthorizationCode)
                .AddToRequestBody(OAuth.Parameters.kParameterInitialCode, loginCode)
                .AddToRequestBody(OAuth.Parameters.kParameterRedirectUri, options.LoginRedirect)
                .AddToRequestBody(OAuth.Parameters.kParameterClientId, options.ClientId)
                .AddToRequestBody(OAuth.Parameters.kParameterScope, options.Scope);
            // Without a secret the exchange relies on client id and redirect alone.
            if (!string.IsNullOrEmpty(options.ClientSecret))
            {
                request.AddToRequestBody(OAuth.Parameters.kParameterClientSecret, options.ClientSecret);
            }
            // No fallback refresh token here, so the token keeps whatever refresh token the reply
            // holds.
            return Execute(request, cancellationToken, json => ParseToken(json, null));
        }

        public Task<ILimitedInputFlowResponse> BeginLimitedInputFlow(CancellationToken cancellationToken)
        {
            var request = RestRequest.Post().WithUrl(kDeviceAuthorizationPath)
                .AddToRequestBody(OAuth.Parameters.kParameterClientId, options.ClientId)
                .AddToRequestBody(OAuth.Parameters.kParameterScope, options.Scope);
            return Execute<ILimitedInputFlowResponse>(request, cancellationToken, json =>
            {
                ThrowIfError(json);
                // The device code is kept for PollForToken, while the user code and verification
                // URIs are what the user is shown.
                return new TidalLimitedInputFlowResponse(json.Value<string>("deviceCode"), json.Value<string>("userCode"), json.Value<string>("verificationUri"),
                    json.Value<string>("verificationUriComplete"), json.Value<uint>("expiresIn"), json.Value<uint>("interval"));
            });
        }

        /// <summary>
        /// Pending and slow-down replies ask for another poll; any other error ends polling without a token.
        /// </summary>
        public Task<(OAuth.EPollingInstruction, OAuthToken)> PollForToken(string deviceCode, CancellationToken cancellationToken)
        {
            var request = OAuth.ConstructLimitedInputFlowPollRequest(kTokenPath, options.ClientId, options.ClientSecret, options.Scope, deviceCode);
            return Execute(request, cancellationToken, json =>
            {
                // A reply without an OAuth error is read as the finished token.
                if (!json.IsErrorResponse())
                {
                    return (OAuth.EPollingInstruction.Complete, ParseToken(json, null));
                }
                switch (json.Value<string>(OAuth.ResponseFields.kErrorResponseFieldError))
                {
                    case OAuth.ResponseFields.kErrorResponseKeepPolling: return (OAuth.EPollingInstruction.PollAgain, (OAuthToken)null);
                    case OAuth.ResponseFields.kErrorResponseSlowPollingDown: return (OAuth.EPollingInstruction.SlowDown, (OAuthToken)null);
                    // A reply flagged as an error but with no error code reads as null, which also
                    // lands here.
                    default: return (OAuth.EPollingInstruction.Failed, (OAuthToken)null);
                }
            });
        }

        /// <summary>
        /// A refresh reply may leave out the refresh token, which then stays the one given.
        /// </summary>
        public Task<OAuthToken> FetchAccessToken(string refreshToken, CancellationToken cancellationToken)
        {
            var request = OAuth.ConstructRefreshRequest(kTokenPath, refreshToken, options.ClientId, options.ClientSecret, options.Scope);
            // Passing the old refresh token makes it the fallback inside ParseToken.
            return Execute(request, cancellationToken, json => ParseToken(json, refreshToken));
        }

        /// <summary>
        /// The username is the one the service gives for the token's session.
        /// </summary>
        public Task<string> GetUsernameForToken(string accessToken, CancellationToken cancellationToken)
        {
            // The same session lookup the authenticator makes, though only the username is read
            // from it.
            var request = RestRequest.Get().WithUrl("sessions").AddHeader("Authorization", "Bearer " + accessToken);
            return Execute(request, cancellationToken, json =>
            {
                ThrowIfError(json);
                return json.Value<string>("username");
            });
        }

        private static OAuthToken ParseToken(JObject json, string refreshToken)
        {
            ThrowIfError(json);
            // For example, a refresh reply holding an access token and an expiry of 3600 but no
            // refresh token, given "r", yields a token with that access token, 3600 and "r".
            return new OAuthToken(json.Value<string>(OAuth.ResponseFields.kTokenResponseFieldAccessToken), json.Value<uint>(OAuth.ResponseFields.kTokenResponseFieldExpiry),
                json.Value<string>(OAuth.ResponseFields.kTokenResponseFieldRefreshToken) ?? refreshToken);
        }

        private static void ThrowIfError(JObject json)
        {
            if (json.IsErrorResponse())
            {
                // The error code, its description and the whole reply text go into the exception.
                throw new OAuthResponseError(json.Value<string>(OAuth.ResponseFields.kErrorResponseFieldError),
                    json.Value<string>(OAuth.ResponseFields.kErrorResponseFieldErrorDescription), json.ToString());
            }
        }

        /// <summary>
        /// Error replies are read too, since OAuth puts its errors in the body.
        /// </summary>
        private Task<T> Execute<T>(IRestRequest request, CancellationToken cancellationToken, Func<JObject, T> parse)
        {
            // Rethrowing the base exception gives callers the original error instead of an
            // AggregateException. Because of NotOnCanceled and the token, a cancelled request or
            // cancelled token leaves the returned task cancelled and skips parsing. The
            // continuation runs on the default scheduler, not the caller's.
            return restApi.ExecuteRaw(request, cancellationToken, false).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception.GetBaseException();
                }
                // Disposing the reader also closes the reply body stream after it has been read.
                using (var reader = new StreamReader(t.Result.Body))
                {
                    // A body that is not a JSON object makes Parse throw, which faults the
                    // returned task.
                    return parse(JObject.Parse(reader.ReadToEnd()));
                }
            }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
