/*
 * Supplies the user-facing status strings shown for a streaming service as it moves through its
 * states, such as finding the service, logging in, login errors, authentication and disablement.
 * Every method asks the optional text provider for a localised string under its own
 * "StreamingService." key and passes a default text along. When there is no provider, or the
 * provider returns null, the same default text is used instead. The methods that take an argument
 * format it into the chosen text's {0} placeholder.
 */
using CyreTro.Os.App;

namespace StreamingService
{
    public class DefaultStreamingServiceStatusLocalisation : IStreamingServiceStatusLocalisation
    {
        /// <summary>
        /// The provider is optional. When it is null, every method returns its built-in default
        /// text.
        /// </summary>
        public DefaultStreamingServiceStatusLocalisation(ILocalisedTextProvider textProvider = null)
        {
            this.textProvider = textProvider;
        }

        public string FindingService()
        {
            // If textProvider is null, the ?. operator makes the whole call null and ?? supplies
            // the literal. If the provider returns null for the key, the same literal is used.
            // Either way the result is never null.
            return textProvider?.Text("StreamingService.FindingService", "Finding service") ?? "Finding service";
        }

        public string Subscribing()
        {
            return textProvider?.Text("StreamingService.Subscribing", "Subscribing") ?? "Subscribing";
        }

        public string SubscriptionDisabled()
        {
            return textProvider?.Text("StreamingService.SubscriptionNotEnabled", "Subscription not enabled") ?? "Subscription not enabled";
        }

        public string AwaitingToken(IPasswordCredentials aCredentials)
        {
            // The chosen text is formatted with aCredentials.Status. A null aCredentials throws
            // NullReferenceException before formatting. A localised text containing a placeholder
            // above {0} makes string.Format throw FormatException.
            return string.Format(textProvider?.Text("StreamingService.AwaitingToken", "Awaiting user token: {0}") ?? "Awaiting user token: {0}", aCredentials.Status);
        }

        public string InvalidLogin()
        {
            return textProvider?.Text("StreamingService.InvalidLogin", "Invalid username and password combination") ?? "Invalid username and password combination";
        }

        public string LoggingIn()
        {
            return textProvider?.Text("StreamingService.LoggingIn", "Logging in") ?? "Logging in";
        }

        public string LoginError(string aMessage)
        {
            // The message is inserted at {0}. For example, "timeout" gives "Login error: timeout"
            // with the default text. A translation without {0} simply drops the message.
            return string.Format(textProvider?.Text("StreamingService.LoginError", "Login error: {0}") ?? "Login error: {0}", aMessage);
        }

        public string LoginErrorWithRetry(string aMessage)
        {
            // Same formatting as LoginError, but with a separate key and text so the scheduled
            // retry can be shown.
            return string.Format(textProvider?.Text("StreamingService.LoginErrorWithRetry", "Login error: {0}, retry scheduled.") ?? "Login error: {0}, retry scheduled.", aMessage);
        }

        public string LoginTimeout()
        {
            return textProvider?.Text("StreamingService.LoginTimeout", "Login timed out") ?? "Login timed out";
        }

        public string NoCredentials()
        {
            return textProvider?.Text("StreamingService.NoCredentials", "Username or password not provided") ?? "Username or password not provided";
        }

        public string CredentialsDisabled()
        {
            return textProvider?.Text("StreamingService.CredentialsDisabled", "Credentials service not enabled") ?? "Credentials service not enabled";
        }

        public string CredentialsUnavailable()
        {
            return textProvider?.Text("StreamingService.CredentialsUnavailable", "Credentials service unavailable") ?? "Credentials service unavailable";
        }

        public string AwaitingCredentials()
        {
            return textProvider?.Text("StreamingService.AwaitingCredentials", "Loading credentials service") ?? "Loading credentials service";
        }

        public string Disposed()
        {
            return textProvider?.Text("StreamingService.Disposed", "Disposed") ?? "Disposed";
        }

        public string Authenticated(string aUser)
        {
            // aUser fills {0}, so user "x" yields "Logged in as x" by default.
            return string.Format(textProvider?.Text("StreamingService.Authenticated", "Logged in as {0}") ?? "Logged in as {0}", aUser);
        }

        public string AnonymousBrowsing(string aUser)
        {
            return textProvider?.Text("StreamingService.AnonymousBrowsing", "Anonymous browsing - favourites not available") ?? "Anonymous browsing - favourites not available";
        }

        public string PlaylistSourceUnavailable()
        {
            return textProvider?.Text("StreamingService.PlaylistSourceUnavailable", "Playlist source is not available on this system") ?? "Playlist source is not available on this system";
        }

        public string Available()
        {
            return textProvider?.Text("StreamingService.Available", "Available") ?? "Available";
        }

        public string OAuthNotLoggedIn()
        {
            return textProvider?.Text("StreamingService.OAuthNotLoggedIn", "Requires login") ?? "Requires login";
        }

        public string OAuthTokenExpired()
        {
            // Delegates to OAuthNotLoggedIn, so an expired token and a missing login show the same
            // text under the same key.
            return OAuthNotLoggedIn();
        }

        public string RefreshingOAuthToken()
        {
            // Has its own key but the same default as LoggingIn, so the two can be translated
            // differently while reading the same when untranslated.
            return textProvider?.Text("StreamingService.RefreshingOAuthToken", "Logging in") ?? "Logging in";
        }

        public string Unsupported()
        {
            return textProvider?.Text("StreamingService.Unsupported", "Service unsupported") ?? "Service unsupported";
        }

        public string NotLoggedIn()
        {
            // Uses a key separate from OAuthNotLoggedIn even though both default to "Requires
            // login".
            return textProvider?.Text("StreamingService.NotLoggedIn", "Requires login") ?? "Requires login";
        }

        public string ServiceDisabled()
        {
            return textProvider?.Text("StreamingService.ServiceDisabled", "Service disabled") ?? "Service disabled";
        }

        public string WaitingForRoom()
        {
            return textProvider?.Text("StreamingService.WaitingForRoom", "Waiting for room") ?? "Waiting for room";
        }

        public string InternalError()
        {
            return textProvider?.Text("StreamingService.InternalError", "Something went wrong. Please try again. If you repeatedly see this issue then please contact our Helpline.") ?? "Something went wrong. Please try again. If you repeatedly see this issue then please contact our Helpline.";
        }

        public string NotAssociated()
        {
            return textProvider?.Text("StreamingService.NotAssociated", "System not associated to Peldevio account") ?? "System not associated to Peldevio account";
        }

        /// <summary>
        /// Set only in the constructor and may be null. Every method guards it with ?. rather than
        /// checking it once.
        /// </summary>
        readonly ILocalisedTextProvider textProvider;
    }
}
