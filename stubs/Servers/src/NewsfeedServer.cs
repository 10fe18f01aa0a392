// Stand-in of the vendor's newsfeed service (cloud.newsfeed.example and its beta host):
// GET /applications/{app}/notifications/feed.json?locale=..&version=.. answers the app's feed from
// data/newsfeed.json, holding the campaigns whose format version the client can read. Publish adds a campaign.
// The articles the adverts link to, /news/* of the vendor's site (www.vendor.example), are pages of the data's paragraphs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class NewsfeedServer : StandInServer
    {
        private static readonly Regex kFeedPath = new Regex("^/applications/([^/]+)/notifications/feed\\.json$");
        private readonly JObject applications;
        private readonly JObject articles;

        public NewsfeedServer() : base("cloud.newsfeed.example", "beta-cloud.newsfeed.example", "www.vendor.example")
        {
            var data = JObject.Parse(File.ReadAllText(DataFile("newsfeed.json")));
            applications = (JObject)data["applications"];
            articles = (JObject)data["articles"];
        }

        // The vendor's site is shared with the account, tickets and registration: it serves only the articles there.
        public override bool Serves(Uri uri) => base.Serves(uri) && (uri.Host != "www.vendor.example" || uri.AbsolutePath.StartsWith("/news/"));

        public void Publish(string app, JObject campaign)
        {
            lock (applications)
            {
                ((JArray)applications[app]["campaigns"]).Add(campaign);
            }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var match = kFeedPath.Match(request.Url.AbsolutePath);
            uint version;
            if (request.HttpMethod == "GET" && articles[request.Url.AbsolutePath] is JObject article)
            {
                var page = Encoding.UTF8.GetBytes($"<html><body><h1>{WebUtility.HtmlEncode((string)article["title"])}</h1>"
                    + string.Concat(article["paragraphs"].Select(p => $"<p>{WebUtility.HtmlEncode((string)p)}</p>")) + "</body></html>");
                response.ContentType = "text/html";
                response.OutputStream.Write(page, 0, page.Length);
            }
            else if (request.HttpMethod != "GET" || !match.Success)
            {
                Reply(response, 404, null);
            }
            else if (request.QueryString["locale"] == null || !uint.TryParse(request.QueryString["version"], out version))
            {
                Reply(response, 400, new JObject { ["error"] = "locale and version are required" });
            }
            else
            {
                lock (applications)
                {
                    var feed = applications[match.Groups[1].Value] as JObject;
                    if (feed == null)
                    {
                        Reply(response, 404, null);
                    }
                    else
                    {
                        var campaigns = feed["campaigns"].Where(c => (uint)c["version"] <= version);
                        Reply(response, 200, new JObject { ["version"] = feed["version"], ["campaigns"] = new JArray(campaigns) });
                    }
                }
            }
            return Task.CompletedTask;
        }
    }
}
