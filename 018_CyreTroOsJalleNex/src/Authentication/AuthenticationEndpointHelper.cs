using System;
using System.Linq;
using System.Web;

namespace CyreTro.Os.JalleNex.Authentication
{
    // The browser part of the OAuth authorization-code sign-in: the address of the sign-in page, and the
    // code read back from the redirect that ends it.
    public static class AuthenticationEndpointHelper
    {
        private static readonly string[] kScopes = { "openid", "email", "profile" };
        private const string kOfflineAccessScope = "offline_access";

        // offlineAccess asks for a refresh token as well.
        public static string CreateAuthEndpointUrl(string authServer, string csrfToken, string clientId, string redirectUrl, bool offlineAccess, Guid nonce, string[] additionalScopes)
        {
            var scopes = kScopes.Concat(offlineAccess ? new[] { kOfflineAccessScope } : new string[0]).Concat(additionalScopes);
            var query = new[]
            {
                ("response_type", "code"), ("client_id", clientId), ("redirect_uri", redirectUrl),
                ("scope", string.Join(" ", scopes)), ("state", csrfToken), ("nonce", nonce.ToString("N"))
            };
            return authServer + "?" + string.Join("&", query.Select(p => p.Item1 + "=" + Uri.EscapeDataString(p.Item2)));
        }

        // Empty unless uri is a redirect to redirectUrl carrying a code (and, with checkState, the CSRF token as its state).
        public static string ParseAuthRedirectForAccessCode(Uri uri, string csrfToken, string redirectUrl, bool checkState)
        {
            if (!string.Equals(uri.GetLeftPart(UriPartial.Path), redirectUrl, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            if (checkState && query["state"] != csrfToken)
            {
                return string.Empty;
            }
            return query["code"] ?? string.Empty;
        }
    }
}
