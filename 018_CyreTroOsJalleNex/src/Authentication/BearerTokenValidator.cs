/*
 * Checks a bearer token against the scope list fixed at construction and logs the reason when it
 * fails.
 */
using System.Linq;
using meldaTo;

namespace CyreTro.Os.JalleNex.Authentication
{
    // Accepts a bearer token only when it decodes and carries every scope this client asks for.
    public class BearerTokenValidator : IBearerTokenValidator
    {
        private readonly string[] requiredScopes;
        private readonly ILog log;

        public BearerTokenValidator(string[] requiredScopes, ILog log)
        {
            this.requiredScopes = requiredScopes;
            this.log = log;
        }

        public bool ValidateScopes(string bearerToken)
        {
            var jwt = JWT.Decode(bearerToken);
            // An undecodable token is missing every required scope; with an empty requiredScopes,
            // missing is empty, so any token passes, even one that cannot be decoded.
            var missing = jwt == null ? this.requiredScopes : this.requiredScopes.Except(jwt.Scopes()).ToArray();
            if (missing.Length > 0)
            {
                // Logs nothing when the token passes.
                this.log.With("BearerTokenValidator", "ValidateScopes").Write(jwt == null ? "token cannot be decoded" : "missing scopes: " + string.Join(" ", missing));
            }
            return missing.Length == 0;
        }
    }
}
