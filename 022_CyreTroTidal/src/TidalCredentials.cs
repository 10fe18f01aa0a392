/*
 * Turns a JSON object holding userId and countryCode into a credentials object that is marked as
 * authenticated, and declares two exception types that take no arguments. FromJsonStream wraps the
 * stream in readers, loads one JObject and passes it to FromJson, which builds the result.
 * TokenType and AccessToken are not set by either factory.
 */
using System.Net.Http;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class SessionLoggedOutException : System.Exception
    {
        public SessionLoggedOutException() : base() {}
    }

    public class UnauthenticatedSessionException : System.Exception
    {
        public UnauthenticatedSessionException() : base() {}
    }

    public class TidalCredentials : IStreamingServiceCredentials
    {
        private const string kJsonPropertyUserId = "userId";
        private const string kJsonPropertyCountryCode = "countryCode";

        public bool IsAuthenticated { get; set; }
        public string UserId { get; set; }
        public string CountryCode { get; set; }
        public ETidalCredentialType TokenType { get; set; }
        public string AccessToken { get; set; }

        public static TidalCredentials FromJsonStream(Stream jsonStream)
        {
            // Disposing these readers also closes jsonStream, so the caller cannot reuse the
            // stream after this call.
            using (StreamReader reader = new StreamReader(jsonStream))
            using (var jsonAsText = new JsonTextReader(reader))
            {
                return FromJson(JObject.Load(jsonAsText));
            }
        }

        public static TidalCredentials FromJson(JObject json)
        {
            // Value<string> returns null for a missing property, so absent fields give a null
            // UserId or CountryCode instead of throwing.
            string userId = json.Value<string>(kJsonPropertyUserId);
            string countryCode = json.Value<string>(kJsonPropertyCountryCode);
            // IsAuthenticated is set to true whenever parsing succeeds, whatever the field values
            // are.
            return new TidalCredentials() { IsAuthenticated = true, UserId = userId, CountryCode = countryCode };
        }
    }
}
