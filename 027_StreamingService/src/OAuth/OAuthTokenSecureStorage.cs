/*
 * Stores each service's OAuth token list as encrypted JSON under the key serviceId plus ".Store",
 * so "music" uses "music.Store"; SetTokens replaces the whole list each time.
 */
using System.Collections.Generic;

using evtaFen;

using Newtonsoft.Json;

namespace StreamingService.OAuth
{
    public class OAuthTokenSecureStorage : IOAuthTokenSecureStorage
    {
        private readonly ISecureSettings settings;

        public OAuthTokenSecureStorage(ISecureSettings settings)
        {
            this.settings = settings;
        }

        public void SetTokens(string serviceId, IEnumerable<OAuthTokenDetails> tokens)
        {
            settings.AddOrUpdateValueEncrypted(serviceId + ".Store", JsonConvert.SerializeObject(tokens));
        }

        public IEnumerable<OAuthTokenDetails> GetTokens(string serviceId)
        {
            // The default is a serialized empty list, so a service with nothing stored yet reads
            // back as an empty sequence.
            string serializedTokens = settings.GetValueOrDefaultDecrypted(serviceId + ".Store", JsonConvert.SerializeObject(System.Linq.Enumerable.Empty<OAuthTokenDetails>()));
            return JsonConvert.DeserializeObject<IEnumerable<OAuthTokenDetails>>(serializedTokens);
        }
    }
}
