/*
 * Carries the settings a session needs: the API base URI, defaulting to kDefaultBaseUri, and the
 * application token supplied at construction. Both stay settable afterwards.
 */
using System;
using System.Net.Http;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class QobuzSessionOptions
    {
        public const String kDefaultBaseUri = "https://www.qobuz.com/api.json/0.2/";

        public QobuzSessionOptions(String aApplicationToken)
        {
            this.BaseUri = kDefaultBaseUri;
            this.ApplicationToken = aApplicationToken;
        }
        public String BaseUri { get; set; }
        public String ApplicationToken { get; set; }
    }
}
