using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Makes HttpClients. CreateClient() applies every registered configurator; the overload
    /// applies only the configurators named (see Configurators).
    /// </summary>
    public interface IHttpClientFactory
    {
        HttpClient CreateClient();
        HttpClient CreateClient(IEnumerable<string> aConfigurators);
    }

    public interface IMessageHandlerFactory
    {
        HttpMessageHandler CreateMessageHandler();
    }

    /// <summary>Names of the client configurators a factory may hold.</summary>
    public static class Configurators
    {
        public const string NoCache = "NoCache";
        public const string NoRedirect = "NoRedirect";
    }

    public static class HttpClientExtensions
    {
        /// <summary>
        /// GETs aUri and reads the body with aDeserialize. A status other than success throws
        /// HttpRequestException; aConfigureRequest, when given, may adjust the request first.
        /// </summary>
        public static async Task<T> GetObjectFrom<T>(this HttpClient aClient, string aUri, CancellationToken aCancellationToken,
            Func<Stream, T> aDeserialize, Action<HttpRequestMessage> aConfigureRequest)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, aUri))
            {
                aConfigureRequest?.Invoke(request);
                using (var response = await aClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, aCancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    using (var stream = await response.Content.ReadAsStreamAsync(aCancellationToken).ConfigureAwait(false))
                    {
                        return aDeserialize(stream);
                    }
                }
            }
        }

        /// <summary>Reads UTF-8 JSON with Newtonsoft.Json; malformed JSON throws a JsonException.</summary>
        public static T NewtonsoftDeserializeJson<T>(Stream aStream)
        {
            using (var reader = new JsonTextReader(new StreamReader(aStream)))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(reader);
            }
        }
    }
}
