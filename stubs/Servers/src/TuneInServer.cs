// Stand-in of the TuneIn directory API (opml.radiotime.com, render=json): Browse.ashx (root, categories, presets,
// schedule, topics), Describe.ashx, Search.ashx, Tune.ashx, Preset.ashx (add, remove, listFolders) and Account.ashx
// (auth), answered from data/tunein.json. Every request must carry a partnerId; presets change only with the
// account's password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Handle rejects a request without a partnerId. Otherwise, under a lock on data, it finds the
    /// account named by the username in the query, decides whether the password signs it in and
    /// copies its presets. It then dispatches on the lowercased path joined by "?" to the c value.
    /// Outline, Describe and Search build the entries, and Send wraps them in a head and body, with
    /// the status given as a string. Adding or removing a preset writes the list back into the
    /// account, so later requests see the change.
    /// </summary>
    public class TuneInServer : StandInServer
    {
        private const string kHost = "http://opml.radiotime.com/";
        private readonly JObject data;

        public TuneInServer() : base("opml.radiotime.com")
        {
            data = JObject.Parse(File.ReadAllText(DataFile("tunein.json")));
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var q = request.QueryString;
            if (string.IsNullOrEmpty(q["partnerId"]))
            {
                Send(response, 403, "partnerId is required", null);
                return Task.CompletedTask;
            }
            lock (data)
            {
                var account = data["accounts"].FirstOrDefault(a => (string)a["username"] == q["username"]);
                var signedIn = account != null && (string)account["password"] == q["password"];
                var presets = account == null ? new List<string>() : account["presets"].Select(p => (string)p).ToList();
                switch (request.Url.AbsolutePath.ToLowerInvariant() + "?" + q["c"])
                {
                    case "/browse.ashx?" when q["id"] == null:
                        Send(response, 200, "Browse", data["root"].Select(r => new JObject { ["type"] = "link", ["text"] = r["text"], ["key"] = r["key"], ["URL"] = kHost + "Browse.ashx?c=" + r["key"] }));
                        break;
                    case "/browse.ashx?presets":
                        Send(response, 200, "Presets", presets.Select(id => Outline(id, presets)));
                        break;
                    case "/browse.ashx?schedule":
                        Send(response, 200, "Schedule", (Station(q["id"])?["schedule"] ?? new JArray()).Children());
                        break;
                    case "/browse.ashx?topics":
                        Send(response, 200, "Topics", ((JArray)Program(q["id"])?["topics"] ?? new JArray()).Select(t => Copy(t, new JObject { ["URL"] = kHost + "Tune.ashx?id=" + t["guide_id"], ["stream_type"] = "download" })));
                        break;
                    case var c when c.StartsWith("/browse.ashx?") && data["categories"][q["c"] ?? ""] != null:
                        Send(response, 200, q["c"], data["categories"][q["c"]].Select(s => new JObject { ["text"] = s["text"], ["key"] = s["key"], ["children"] = new JArray(s["items"].Select(id => Outline((string)id, presets))) }));
                        break;
                    case "/describe.ashx?":
                        Send(response, 200, "Describe", Describe(q["id"], presets));
                        break;
                    case "/search.ashx?":
                    case "/search.ashx?artist":
                        Send(response, 200, "Search Results", Search(q["query"] ?? "", q["c"] == "artist" ? "artist" : q["types"], presets));
                        break;
                    case "/tune.ashx?":
                        var stream = Station(q["id"])?["stream"] ?? data["programs"].Children<JProperty>().SelectMany(p => p.Value["topics"]).FirstOrDefault(t => (string)t["guide_id"] == q["id"])?["stream"];
                        Send(response, stream == null ? 404 : 200, "Tune", stream == null ? null : new[] { new JObject { ["url"] = stream, ["media_type"] = "mp3" } });
                        break;
                    case "/preset.ashx?listFolders":
                        Send(response, 200, "Folders", (account?["folders"] ?? new JArray()).Children());
                        break;
                    case "/preset.ashx?add":
                    case "/preset.ashx?remove":
                        if (!signedIn)
                        {
                            Send(response, 401, "Authentication failed", null);
                            break;
                        }
                        presets.Remove(q["id"]);
                        if (q["c"] == "add")
                            presets.Add(q["id"]);
                        account["presets"] = new JArray(presets);
                        Send(response, 200, "Presets", null);
                        break;
                    case "/account.ashx?auth":
                        Send(response, signedIn ? 200 : 401, signedIn ? "Account" : "Authentication failed", null);
                        break;
                    default:
                        Send(response, 400, "Invalid method", null);
                        break;
                }
            }
            return Task.CompletedTask;
        }

        private JToken Station(string id)
        {
            return id == null ? null : data["stations"][id];
        }

        private JToken Program(string id)
        {
            return id == null ? null : data["programs"][id];
        }

        /// <summary>
        /// A station or show as it stands in a listing.
        /// </summary>
        private JObject Outline(string id, List<string> presets)
        {
            var station = Station(id);
            if (station != null)
                return new JObject { ["type"] = "audio", ["text"] = station["name"], ["guide_id"] = id, ["URL"] = kHost + "Tune.ashx?id=" + id, ["subtext"] = station["slogan"],
                    ["image"] = station["image"], ["current_track"] = station["current_song"], ["bitrate"] = 128, ["formats"] = "mp3", ["is_preset"] = presets.Contains(id) };
            var program = Program(id);
            return new JObject { ["type"] = "link", ["text"] = program["title"], ["guide_id"] = id, ["URL"] = kHost + "Browse.ashx?id=" + id, ["subtext"] = program["hosts"], ["is_preset"] = presets.Contains(id) };
        }

        private IEnumerable<JObject> Describe(string id, List<string> presets)
        {
            var station = Station(id);
            if (station != null)
                return new[] { Copy(station, new JObject { ["guide_id"] = id, ["logo"] = station["image"], ["detail_url"] = "http://tunein.example/radio/" + id, ["is_preset"] = presets.Contains(id), ["has_schedule"] = station["schedule"] != null }) };
            var program = Program(id);
            if (program != null)
                return new[] { Copy(program, new JObject { ["guide_id"] = id, ["detail_url"] = "http://tunein.example/program/" + id, ["is_preset"] = presets.Contains(id), ["has_topics"] = program["topics"] != null }) };
            return new JObject[0];
        }

        /// <summary>
        /// Stations or shows whose name holds the query, or stations now playing an artist whose name holds it.
        /// </summary>
        private IEnumerable<JObject> Search(string query, string type, List<string> presets)
        {
            IEnumerable<string> ids = new string[0];
            if (query.Length > 0 && type == "artist")
                ids = data["stations"].Children<JProperty>().Where(p => Holds(p.Value["current_artist"], query)).Select(p => p.Name);
            else if (query.Length > 0 && type == "program")
                ids = data["programs"].Children<JProperty>().Where(p => Holds(p.Value["title"], query)).Select(p => p.Name);
            else if (query.Length > 0)
                ids = data["stations"].Children<JProperty>().Where(p => Holds(p.Value["name"], query)).Select(p => p.Name);
            var results = ids.Select(id => Outline(id, presets)).ToList();
            return results.Count > 0 ? results : new List<JObject> { new JObject { ["type"] = "text", ["text"] = "No results for " + query } };
        }

        /// <summary>
        /// A copy of an entry of the data with the given fields added.
        /// </summary>
        private static JObject Copy(JToken entry, JObject fields)
        {
            var copy = (JObject)entry.DeepClone();
            copy.Merge(fields);
            return copy;
        }

        private static bool Holds(JToken value, string query)
        {
            return value != null && ((string)value).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void Send(HttpListenerResponse response, int status, string title, IEnumerable<JToken> body)
        {
            Reply(response, status, new JObject { ["head"] = new JObject { ["title"] = title, ["status"] = status.ToString() }, ["body"] = new JArray(body ?? new JToken[0]) });
        }
    }
}
