// Stand-in of the vendor's product-registration service (www.vendor.example and www-sys.vendor.example):
// POST /api/product-registrations/ answers which of the posted products still want registering (not registered,
// not deferred) and when to check again; POST /api/product-registrations/vendor-app/register registers serial
// numbers from a form, keeping the form, or defers them (maybeLater / neverAskAgain). Starts from data/product-registrations.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class ProductRegistrationServer : StandInServer
    {
        private readonly object lockObj = new object();
        private readonly HashSet<string> registered;
        private readonly HashSet<string> neverAskAgain;
        private readonly Dictionary<string, DateTime> maybeLater = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, JObject> forms = new Dictionary<string, JObject>();
        private readonly int checkInDays;

        public ProductRegistrationServer() : base("www.vendor.example", "www-sys.vendor.example")
        {
            var data = JObject.Parse(File.ReadAllText(DataFile("product-registrations.json")));
            checkInDays = (int)data["checkInDays"];
            registered = new HashSet<string>(data["registered"].Values<string>());
            neverAskAgain = new HashSet<string>(data["neverAskAgain"].Values<string>());
        }

        public override bool Serves(Uri uri) => base.Serves(uri) && uri.AbsolutePath.StartsWith("/api/product-registrations");

        public bool IsRegistered(string serialNumber)
        {
            lock (lockObj) { return registered.Contains(serialNumber); }
        }

        /// <summary>The form that registered a serial number (the owner's details and the products sent with it), or null.</summary>
        public JObject FormOf(string serialNumber)
        {
            lock (lockObj) { return forms.GetValueOrDefault(serialNumber); }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var body = request.HttpMethod == "POST" ? ReadJson(request) as JObject : null;
            if (body == null || (path != "/api/product-registrations" && path != "/api/product-registrations/vendor-app/register"))
            {
                Reply(response, body == null ? 400 : 404, null);
            }
            else if (path == "/api/product-registrations")
            {
                Check(body, response);
            }
            else
            {
                Register(body, response);
            }
            return Task.CompletedTask;
        }

        private void Check(JObject body, HttpListenerResponse response)
        {
            var products = body["products"] as JArray;
            if (products == null)
            {
                Reply(response, 400, new JObject { ["errors"] = new JArray("products is required") });
                return;
            }
            lock (lockObj)
            {
                var due = products.Where(p =>
                {
                    var sn = (string)p["sn"];
                    DateTime until;
                    return sn != null && !registered.Contains(sn) && !neverAskAgain.Contains(sn) &&
                        !(maybeLater.TryGetValue(sn, out until) && until > DateTime.UtcNow);
                });
                Reply(response, 200, new JObject
                {
                    ["productRegistrationInfos"] = new JArray(due.Select(p => new JObject
                    {
                        ["serialNumber"] = p["sn"], ["productName"] = p["productName"], ["roomName"] = p["roomName"]
                    })),
                    ["nextCheckInDate"] = DateTime.UtcNow.AddDays(checkInDays).ToString("o")
                });
            }
        }

        private void Register(JObject body, HttpListenerResponse response)
        {
            var serials = body["serialNumbers"]?.Values<string>().ToList() ?? new List<string>();
            var errors = new JArray();
            if (serials.Count == 0) errors.Add("At least one serial number is required.");
            var deferring = (bool?)body["maybeLater"] == true || (bool?)body["neverAskAgain"] == true;
            if (!deferring)
            {
                if (string.IsNullOrWhiteSpace((string)body["name"])) errors.Add("Name is required.");
                var email = (string)body["emailAddress"];
                if (string.IsNullOrWhiteSpace(email) || !email.Contains("@")) errors.Add("A valid email address is required.");
            }
            if (errors.Count > 0)
            {
                Reply(response, 400, new JObject { ["errors"] = errors });
                return;
            }
            lock (lockObj)
            {
                foreach (var sn in serials)
                {
                    if (!deferring) { registered.Add(sn); forms[sn] = body; }
                    else if ((bool?)body["neverAskAgain"] == true) neverAskAgain.Add(sn);
                    else maybeLater[sn] = DateTime.UtcNow.AddDays(checkInDays);
                }
            }
            Reply(response, 200, new JObject { ["registered"] = new JArray(deferring ? new string[0] : serials.ToArray()) });
        }
    }
}
