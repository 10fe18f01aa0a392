/*
 * Sends registration contacts to a remote service over HTTP. Post serialises a JSON value, posts
 * it to the service endpoint with versioned JSON headers and parses the reply as JSON.
 * RemindMeLater posts a form-encoded maybe-later request for a set of products to the registration
 * endpoint. Both create a new HttpClient per call and send a User-Agent built from product,
 * version and platform. SetEndpoints replaces both URLs, and later calls use the new values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;

namespace garviZo
{
    public class RegistrationEndpointPeldevio : IRegistrationEndpoint
    {
        private readonly string iProduct;
        private readonly string iVersion;
        private readonly string iPlatform;
        private readonly ILog iLog;
        private string serviceEndpoint;
        private string registrationEndpoint;

        public RegistrationEndpointPeldevio(string aProduct, string aVersion, string aPlatform, string serviceEndpoint, string registrationEndpoint, ILog alog)
        {
            iProduct = aProduct;
            iVersion = aVersion;
            iPlatform = aPlatform;
            this.serviceEndpoint = serviceEndpoint;
            this.registrationEndpoint = registrationEndpoint;
            iLog = alog;
        }

        public void SetEndpoints(string serviceEndpoint, string registrationEndpoint)
        {
            this.serviceEndpoint = serviceEndpoint;
            this.registrationEndpoint = registrationEndpoint;
        }

        /// <summary>
        /// Request and reply are both logged in full. The reply body goes to JsonParser whatever
        /// the status code, and a failed post faults the returned task, which Registration unwraps
        /// through t.Result.
        /// </summary>
        public async Task<JsonValue> Post(JsonValue aValue)
        {
            string strValue = aValue.Serialise();
            iLog.Write("Registration contact request JSON: {0}", strValue);
            ByteArrayContent content = new ByteArrayContent(Encoding.UTF8.GetBytes(strValue));
            HttpClient client = new HttpClient();
            HttpHelper.AppendUserAgentHeaders(client, iProduct, iVersion, iPlatform);
            HttpHelper.AppendServiceHeaders(client, content);
            HttpResponseMessage response = await client.PostAsync(serviceEndpoint, content);
            using (Stream stream = await response.Content.ReadAsStreamAsync())
            using (StreamReader reader = new StreamReader(stream))
            {
                JsonValue v = JsonParser.Parse(reader.ReadToEnd());
                iLog.Write("Registration contact response JSON: {0}", v.Serialise());
                return v;
            }
        }

        public bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            try
            {
                // Redirects are not followed, so a 3xx reply counts as failure because it is not a
                // success status.
                HttpClientHandler handler = new HttpClientHandler();
                handler.AllowAutoRedirect = false;
                HttpClient client = new HttpClient(handler);
                HttpHelper.AppendUserAgentHeaders(client, iProduct, iVersion, iPlatform);
                var content = GenerateRequestContent(aRegistrations, aInstallId);
                iLog.Write("Registration RemindMeLater URL: {0}", registrationEndpoint);
                iLog.Write("Registration RemindMeLater request content: {0}", Encoding.UTF8.GetString(content, 0, content.Length));

                ByteArrayContent byteContent = new ByteArrayContent(content);
                HttpHelper.AppendFormHeaders(client, byteContent);

                // Blocks the calling thread until the post completes, which makes the method
                // synchronous.
                var response = client.PostAsync(registrationEndpoint, byteContent).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    iLog.Write("Registration: RemindMeLater returned failure code: {0}", response.StatusCode, response.ReasonPhrase);
                }
                return response.IsSuccessStatusCode;
            }
            catch (Exception e) when (e is WebException || e is HttpRequestException)
            {
                iLog.Write("Registration: exception during RemindMeLater:");
                iLog.Write(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Builds the body as raw bytes: MaybeLater=True&amp;, then one SerialNumbers=id per
        /// product joined by &amp;, then &amp;InstallId=id if the id is not blank. Ids A and B with
        /// install X give MaybeLater=True&amp;SerialNumbers=A&amp;SerialNumbers=B&amp;InstallId=X.
        /// Values are inserted without URL encoding, and with no products the body ends in a bare
        /// &amp;.
        /// </summary>
        private static byte[] GenerateRequestContent(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            byte[] soFarSoGood = Encoding.UTF8.GetBytes("MaybeLater=True&");
            byte[] serialNumbers = Encoding.UTF8.GetBytes(String.Join("&", aRegistrations.Select(x => String.Format("SerialNumbers={0}", x.ProductId))));
            byte[] installId = new byte[0];
            if (!String.IsNullOrWhiteSpace(aInstallId))
            {
                installId = Encoding.UTF8.GetBytes(String.Format("&InstallId={0}", aInstallId));
            }

            byte[] content;
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(soFarSoGood, 0, soFarSoGood.Length);
                stream.Write(serialNumbers, 0, serialNumbers.Length);
                stream.Write(installId, 0, installId.Length);
                content = stream.ToArray();
            }
            return content;
        }
    }
}
