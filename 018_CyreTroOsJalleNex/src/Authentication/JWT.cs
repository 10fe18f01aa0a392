using System;
using System.Collections.Generic;
using System.Linq;
using JWT.Builder;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.JalleNex.Authentication
{
    // The claims of a bearer token (a JSON Web Token), read without checking its signature.
    public class JWT
    {
        private readonly JObject claims;

        private JWT(JObject claims)
        {
            this.claims = claims;
        }

        // Null when the token cannot be decoded.
        public static JWT Decode(string token)
        {
            try
            {
                return new JWT(JObject.Parse(JwtBuilder.Create().DoNotVerifySignature().Decode(token)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The local time the token expires ("exp"); DateTime.MinValue when it has none.
        public DateTime Expiry()
        {
            var exp = this.claims["exp"];
            return exp == null ? DateTime.MinValue : DateTimeOffset.FromUnixTimeSeconds((long)exp).LocalDateTime;
        }

        // The "scope" claim, given either as one space-separated string or as an array.
        public IEnumerable<string> Scopes()
        {
            var scope = this.claims["scope"];
            if (scope is JArray array)
            {
                return array.Values<string>().ToList();
            }
            return scope == null ? new string[0] : ((string)scope).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
