/*
 * Holds data shared by the OAuth login flows: the URI, the user code and a pending token task for
 * limited-input and cloud-playlist flows, and the result of a redirect-URL flow. OAuthCredentials
 * is an immutable snapshot of an OAuth credential's flags, token state, username and token id. Its
 * equality and hashing use the same fields, so snapshots can be compared or deduplicated.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    public class LimitedInputFlowDetails
    {
        public string Uri { get; set; }
        public string UserAuthCode { get; set; }
        /// <summary>
        /// A task that completes with the token details once the user has finished the flow with
        /// UserAuthCode at Uri.
        /// </summary>
        public Task<OAuthTokenDetails> CompletionCallback { get; set; }
    }

    public class CloudPlaylistLimitedInputFlowDetails
    {
        public string Uri { get; set; }
        public string UserAuthCode { get; set; }
        public Task<IOAuthToken> CompletionCallback { get; set; }
    }

    public class RedirectUrlDetails
    {
        public bool Success { get; set; }
        public Task<OAuthTokenDetails> CompletionCallback { get; set; }
    }

    class OAuthCredentials : IOAuthCredentials, ICredentials
    {
        /// <summary>
        /// The default snapshot is inactive, disabled and unavailable, with token state
        /// TokenRefreshInProgress and empty username and token id.
        /// </summary>
        public OAuthCredentials()
            : this(false, false, false, EOAuthTokenState.TokenRefreshInProgress, string.Empty, string.Empty)
        { }

        public OAuthCredentials(bool active, bool enabled, bool available, EOAuthTokenState tokenState, string username, string tokenId)
        {
            Active = active;
            Enabled = enabled;
            Available = available;
            TokenState = tokenState;
            Username = username;
            TokenId = tokenId;
        }

        public EOAuthTokenState TokenState { get; }

        public ECredentialsType Type => ECredentialsType.OAuth;

        public bool Active { get; }

        public bool Enabled { get; }

        public bool Available { get; }

        public string Username { get; }

        public string TokenId { get; }

        public override bool Equals(object obj)
        {
            var other = obj as OAuthCredentials;

            if (other == null)
            {
                return false;
            }

            // TokenId and the constant Type are left out, so two snapshots that differ only in
            // token id compare equal.
            return Active == other.Active && Enabled == other.Enabled && Available == other.Available && Username == other.Username && TokenState == other.TokenState;
        }

        public override int GetHashCode()
        {
            // Builds a key from the same fields Equals compares, so equal snapshots hash alike.
            // For example, active, enabled, unavailable, username "x" and state value 2 give
            // "AE-x2".
            var buffer = new StringBuilder(256);

            buffer.Append((Active ? 'A' : '-'));
            buffer.Append((Enabled ? 'E' : '-'));
            buffer.Append((Available ? 'A' : '-'));
            buffer.Append(Username);
            buffer.Append((int)TokenState);

            return buffer.ToString().GetHashCode();
        }
    }
}
