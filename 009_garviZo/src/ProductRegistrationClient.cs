/*
 * Talks to the product registration web API through an HttpClient taken from a factory. It posts a
 * serial-number check and deserialises the JSON reply. It posts a registration form and returns
 * success plus any error strings. It also posts a defer request asking not to be reminded for now,
 * or never again. Both endpoints are fixed at construction, with a flag choosing between two
 * hosts. Each call adds an Accept header to the client's default headers before posting and
 * removes it after the post returns, so that header is shared client state meant to last for one
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using garviZo.RequestModels;
using garviZo.ResponseModels;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace garviZo
{
    public class ProductRegistrationClient : IProductRegistrationClient
    {
        private readonly Uri serialNumberCheckEndpoint;
        private readonly Uri formSubmissionEndpoint;
        private readonly ILog log;
        private readonly HttpClient httpClient;

        /// <summary>
        /// useSysEndpoint switches both endpoints together, so the check and form URIs always share
        /// a host.
        /// </summary>
        public ProductRegistrationClient(
            IHttpClientFactory httpClientFactory, 
            ILog log,
            bool useSysEndpoint = false)
        {
            httpClient = httpClientFactory.CreateClient(); ;
            this.log = log;
            serialNumberCheckEndpoint = useSysEndpoint
                ? new Uri("https://www-sys.vendor.example/api/product-registrations/")
                : new Uri("https://www.vendor.example/api/product-registrations/");
            formSubmissionEndpoint = useSysEndpoint
                ? new Uri("https://www-sys.vendor.example/api/product-registrations/vendor-app/register")
                : new Uri("https://www.vendor.example/api/product-registrations/vendor-app/register");

        }

        public async Task<SerialNumberCheckResponseModel> CheckSerialNumbers(
            SerialNumberCheckRequestModel productsToCheck,
            CancellationToken cancellationToken)
        {
            // Ensure the reply from the new endpoint is in the same format until the response model
            // has been updated for v2
            httpClient.DefaultRequestHeaders.Add("Accept", "application/vnd.peldevio.api.product-registration-result+json;version=2");

            // The request model is serialised with Json.NET and sent as a UTF-8 JSON body.
            StringContent stringContent = new StringContent(SerializeProductInfo(productsToCheck),
                                                            Encoding.UTF8, "application/json");
            
            // The token is checked here and is also passed to PostAsync, so a token cancelled
            // earlier stops the call before any network work starts.
            cancellationToken.ThrowIfCancellationRequested();

            HttpResponseMessage response = await httpClient.PostAsync(serialNumberCheckEndpoint, stringContent, cancellationToken);
            
            // Remove clears every Accept value on the client, not only the one added above.
            httpClient.DefaultRequestHeaders.Remove("Accept");

            if (response.IsSuccessStatusCode)
            {
                string resultContent = await response.Content.ReadAsStringAsync();
                // The body is deserialised only for a 2xx status; any other status is logged and
                // the caller gets null rather than an exception.
                return DeserialiseSerialCheckResponse(resultContent);
            }
            
            log.Write($"Request failed - response code: {response.StatusCode}");
            return null;

        }

        public async Task<(bool, string[])> SubmitRegistrationForm(
            CRMFormSubmissionRequestModel crmFormSubmissionRequestModel,
            CancellationToken cancellationToken)
        {
            // Ensure we get the reply from the new endpoint in a JSON format rather than as a HTML page (which is the default)
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

            StringContent stringContent = new StringContent(SerializeFormInfo(crmFormSubmissionRequestModel),
                                                            Encoding.UTF8, "application/json");

            // Setting CharSet to an empty string drops the charset parameter that StringContent
            // adds, so Content-Type goes out as bare application/json.
            stringContent.Headers.ContentType.CharSet = "";

            cancellationToken.ThrowIfCancellationRequested();

            HttpResponseMessage response = await httpClient.PostAsync(formSubmissionEndpoint, stringContent, cancellationToken);

            httpClient.DefaultRequestHeaders.Remove("Accept");

            // The body is read for every status but parsed only when the status is not a success.
            var responseContent = await response.Content.ReadAsStringAsync();
            
            string[] errors = null;
            
            // Check for errors returned from CRM
            if (!response.IsSuccessStatusCode)
            {
                // If the error body cannot be parsed, the failure is logged and errors stays null,
                // so the caller sees (false, null) instead of an exception.
                try
                {
                    errors = DeserialiseErrorResponse(responseContent).Errors;
                }
                catch (Exception e)
                {
                    log.Write("Failed to deserialise errors from registration response - " + e.Message);
                }
            }
            
            // A success always comes back with a null error array.
            return (response.IsSuccessStatusCode, errors);
        }

        public async Task DeferCheck(string[] serialNumbers, CancellationToken cancellationToken, bool permanently = false)
        {
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

            // permanently chooses between the never-ask-again and maybe-later request models; both
            // carry the same serial-number list.
            IDeferCheckRequestViewModel deferViewModel;
            if (permanently)
            {
                deferViewModel = new RegistrationNeverAskAgainRequestModel();
            }
            else
            {
                deferViewModel = new RegistrationMaybeLaterRequestModel();
            }
            deferViewModel.SerialNumbers = serialNumbers.ToList();

            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(deferViewModel),
                                                            Encoding.UTF8, "application/json");

            stringContent.Headers.ContentType.CharSet = "";

            cancellationToken.ThrowIfCancellationRequested();

            // The reply is not read; the task completes once the post returns.
            await httpClient.PostAsync(formSubmissionEndpoint, stringContent, cancellationToken);

            httpClient.DefaultRequestHeaders.Remove("Accept");
        }

        private string SerializeProductInfo(SerialNumberCheckRequestModel productsToCheck)
        {
            return JsonConvert.SerializeObject(productsToCheck);
        }

        private SerialNumberCheckResponseModel DeserialiseSerialCheckResponse(string response)
        {
            return JsonConvert.DeserializeObject<SerialNumberCheckResponseModel>(response);
        }

        private SubmissionErrorResponseModel DeserialiseErrorResponse(string response)
        {
            return JsonConvert.DeserializeObject<SubmissionErrorResponseModel>(response);
        }

        private string SerializeFormInfo(CRMFormSubmissionRequestModel formInfo)
        {
            return JsonConvert.SerializeObject(formInfo);
        }
    }
}
