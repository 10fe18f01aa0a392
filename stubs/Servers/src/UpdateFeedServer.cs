// Stand-in of the vendor's app-update feed (updates.vendor.example): GET /{product}/feed.json answers the product's
// releases from data/app-updates.json in the shape the auto-updater reads ({"releases": [{"version", "quality",
// "notes"}]}). Publish adds a release, as when a newer version of the app comes out.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class UpdateFeedServer : StandInServer
    {
        private static readonly Regex kFeedPath = new Regex("^/([^/]+)/feed\\.json$");
        private readonly JObject products;

        public UpdateFeedServer() : base("updates.vendor.example")
        {
            products = (JObject)JObject.Parse(File.ReadAllText(DataFile("app-updates.json")))["products"];
        }

        public void Publish(string product, string version, string quality, params string[] notes)
        {
            lock (products)
            {
                var feed = products[product] as JObject;
                if (feed == null) products[product] = feed = new JObject { ["releases"] = new JArray() };
                ((JArray)feed["releases"]).Add(new JObject { ["version"] = version, ["quality"] = quality, ["notes"] = new JArray(notes) });
            }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var match = kFeedPath.Match(request.Url.AbsolutePath);
            lock (products)
            {
                var feed = match.Success && request.HttpMethod == "GET" ? products[Uri.UnescapeDataString(match.Groups[1].Value)] : null;
                Reply(response, feed == null ? 404 : 200, feed);
            }
            return Task.CompletedTask;
        }
    }
}
