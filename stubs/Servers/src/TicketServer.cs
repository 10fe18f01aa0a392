// Stand-in of the vendor's support-ticket service (www.vendor.example and www-sys.vendor.example; it claims only
// its own paths, the hosts' other paths belong to other stand-ins): POST /api/ticket-requests keeps a ticket as the
// ticketing client posts it (type Report or Request, email, comment, logs) and answers its id; a malformed ticket is
// refused. POST /api/device-logs keeps the log a device sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Keeps posted tickets and device logs in memory, each list under its own lock and read back
    /// as a snapshot list so a caller can check what the app sent. Ticket ids count up from 1001
    /// for each instance, and nothing outlives it.
    /// </summary>
    public class TicketServer : StandInServer
    {
        private static readonly string[] kPaths = { "/api/ticket-requests", "/api/device-logs" };
        private static readonly string[] kTypes = { "Report", "Request" };
        private readonly List<JObject> tickets = new List<JObject>();
        private readonly List<string> deviceLogs = new List<string>();

        public TicketServer() : base("www.vendor.example", "www-sys.vendor.example")
        {
        }

        public override bool Serves(Uri uri) => base.Serves(uri) && kPaths.Contains(uri.AbsolutePath.TrimEnd('/'));

        public IReadOnlyList<JObject> Tickets
        {
            get { lock (tickets) { return tickets.ToList(); } }
        }

        public IReadOnlyList<string> DeviceLogs
        {
            get { lock (deviceLogs) { return deviceLogs.ToList(); } }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod != "POST" || !kPaths.Contains(path))
            {
                Reply(response, 404, null);
            }
            else if (path == "/api/device-logs")
            {
                string log;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) { log = reader.ReadToEnd(); }
                if (log.Length == 0)
                {
                    Reply(response, 400, new JObject { ["errors"] = new JArray("The log is empty.") });
                    return Task.CompletedTask;
                }
                lock (deviceLogs) { deviceLogs.Add(log); }
                Reply(response, 201, null);
            }
            else
            {
                Submit(ReadJson(request) as JObject, response);
            }
            return Task.CompletedTask;
        }

        private void Submit(JObject ticket, HttpListenerResponse response)
        {
            var errors = new JArray();
            if (ticket == null)
            {
                errors.Add("The ticket is not a JSON object.");
            }
            else
            {
                if (!kTypes.Contains((string)ticket["type"])) errors.Add("type must be Report or Request.");
                var email = (string)ticket["email"];
                if (string.IsNullOrWhiteSpace(email) || !email.Contains("@")) errors.Add("A valid email address is required.");
                if (string.IsNullOrWhiteSpace((string)ticket["comment"])) errors.Add("A comment is required.");
                if (ticket["logs"] != null && ticket["logs"].Type != JTokenType.Null &&
                    !(ticket["logs"] is JObject logs && logs.Properties().All(p => p.Value.Type == JTokenType.String)))
                {
                    errors.Add("logs must map names to text.");
                }
            }
            if (errors.Count > 0)
            {
                Reply(response, 400, new JObject { ["errors"] = errors });
                return;
            }
            string id;
            lock (tickets)
            {
                id = (tickets.Count + 1001).ToString();
                ticket["id"] = id;
                tickets.Add(ticket);
            }
            Reply(response, 201, new JObject { ["id"] = id });
        }
    }
}
