/*
 * Builds OAuth token requests and classifies parsed token endpoint replies. Both builders start a
 * POST request and add form body fields, so the request checks in RestRequest apply to their
 * arguments. The two extension methods decide a reply's kind only from which keys it contains. The
 * nested constant classes hold the parameter and response field names, and the builders write the
 * same values as literals.
 */
using Newtonsoft.Json.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public static class OAuth
    {
        public const uint kMaxTokenBytes = 2048;

        /// <summary>
        /// A null or empty refresh token, client id or scope makes AddToRequestBody throw
        /// ArgumentException, so only the secret is optional here.
        /// </summary>
        public static IRestRequest ConstructRefreshRequest(string refreshEndpoint, string refreshToken, string clientId,
            string clientSecret, string scope)
        {
            IRestRequest request = RestRequest.Post().WithUrl(refreshEndpoint)
                .AddToRequestBody("grant_type", "refresh_token")
                .AddToRequestBody("refresh_token", refreshToken)
                .AddToRequestBody("client_id", clientId)
                .AddToRequestBody("scope", scope);

            // An empty or null secret leaves the field out entirely instead of sending an empty
            // value, so clients without a secret can use this builder.
            if (!string.IsNullOrEmpty(clientSecret))
            {
                request.AddToRequestBody("client_secret", clientSecret);
            }

            return request;
        }

        /// <summary>
        /// Sends the device code with the device-code grant type and the same client fields, and it
        /// has the same null rules and optional secret handling as the refresh builder.
        /// </summary>
        public static IRestRequest ConstructLimitedInputFlowPollRequest(string pollEndpoint,
            string clientId, string clientSecret, string scope, string deviceCode)
        {
            IRestRequest request = RestRequest.Post().WithUrl(pollEndpoint)
                .AddToRequestBody("grant_type", "urn:ietf:params:oauth:grant-type:device_code")
                .AddToRequestBody("client_id", clientId)
                .AddToRequestBody("scope", scope)
                .AddToRequestBody("device_code", deviceCode);

            if (!string.IsNullOrEmpty(clientSecret))
            {
                request.AddToRequestBody("client_secret", clientSecret);
            }

            return request;
        }

        /// <summary>
        /// Lists four outcomes that a caller can pick after a poll reply: finish, poll again, poll
        /// more slowly, or give up.
        /// </summary>
        public enum EPollingInstruction : byte
        {
            Complete,
            PollAgain,
            SlowDown,
            Failed
        }

        /// <summary>
        /// A reply counts as an error as soon as it has an "error" key, whatever that key's value
        /// is.
        /// </summary>
        public static bool IsErrorResponse(this JObject json)
        {
            return json.ContainsKey(ResponseFields.kErrorResponseFieldError);
        }

        /// <summary>
        /// A reply that holds both "access_token" and "error" passes both this check and the error
        /// check, so callers must choose which one to test first.
        /// </summary>
        public static bool IsRefreshResponse(this JObject json)
        {
            return json.ContainsKey(ResponseFields.kTokenResponseFieldAccessToken);
        }

        public static class Parameters
        {
            public const string kParameterGrantType = "grant_type";
            public const string kParameterRefreshToken = "refresh_token";
            public const string kParameterDeviceCode = "device_code";
            public const string kParameterClientId = "client_id";
            public const string kParameterClientSecret = "client_secret";
            public const string kParameterScope = "scope";
            public const string kParameterInitialCode = "code";
            public const string kParameterRedirectUri = "redirect_uri";

            public const string kGrantTypeRefresh = "refresh_token";
            public const string kGrantTypeAuthorizationCode = "authorization_code";
            public const string kGrantTypeDeviceCode = "urn:ietf:params:oauth:grant-type:device_code";
        }

        public static class ResponseFields
        {
            public const string kTokenResponseFieldType = "token_type";
            public const string kTokenResponseFieldExpiry = "expires_in";
            public const string kTokenResponseFieldAccessToken = "access_token";
            public const string kTokenResponseFieldRefreshToken = "refresh_token";

            public const string kErrorResponseFieldError = "error";
            public const string kErrorResponseFieldErrorDescription = "error_description";
            /// <summary>
            /// These two values of the error field mean that polling should go on, plain or slowed
            /// down, rather than stop.
            /// </summary>
            public const string kErrorResponseKeepPolling = "authorization_pending";
            public const string kErrorResponseSlowPollingDown = "slow_down";
        }

    }
}
