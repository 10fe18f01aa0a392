// Stand-in of the vendor's Linn.Ticketing library: posts a ticket as JSON to the ticket service and calls back with
// the outcome ({"id": "..."} in the reply gives the ticket id). A host stand-in may set Handler to route the request.
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using CyreTro.Xen;
using Linn.Ticketing.Interfaces;

namespace Linn.Ticketing
{
    public class TicketEndpoint : ITicketEndpoint
    {
        private static readonly HttpMessageHandler iDefaultHandler = new HttpClientHandler();
        private readonly string iUri;

        public TicketEndpoint(IFrameworkRuntime aFrameworkRuntime, string aUri)
        {
            iUri = aUri;
        }

        public static HttpMessageHandler Handler { get; set; }

        public void Submit(ITicket aTicket, Action<ITicketSubmission> aCallback)
        {
            Task.Run(async () =>
            {
                TicketSubmission result;
                try
                {
                    using (var client = new HttpClient(Handler ?? iDefaultHandler, false))
                    using (var response = await client.PostAsync(iUri, JsonContent.Create(aTicket, aTicket.GetType())))
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        result = response.IsSuccessStatusCode
                            ? new TicketSubmission(true, JsonDocument.Parse(body).RootElement.GetProperty("id").ToString(), string.Empty)
                            : new TicketSubmission(false, string.Empty, (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                }
                catch (Exception e)
                {
                    result = new TicketSubmission(false, string.Empty, e.Message);
                }
                aCallback(result);
            });
        }

        private class TicketSubmission : ITicketSubmission
        {
            public TicketSubmission(bool aSucceeded, string aTicketId, string aMessage)
            {
                Succeeded = aSucceeded;
                TicketId = aTicketId;
                Message = aMessage;
            }

            public bool Succeeded { get; }
            public string TicketId { get; }
            public string Message { get; }
        }
    }
}
