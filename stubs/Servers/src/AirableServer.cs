// Stand-in of the Airable API (hosts *.airable.io), answered from data/airable.json. V1, the radio directory:
// POST /authentication issues device access tokens; every other V1 request needs one (Basic token:signature), else
// it gets the authentication error object; a path with no object gets a not-found error object; radios/search
// lists the stations whose title holds q. V2, Deezer: /deezer is the service object (sign-in actions, account,
// search form, root menu); sign-in is a plain stand-in (deezer/login -> oauth/start -> oauth/authorize, which signs
// in and redirects to the return URL), deezer/logout signs out; a track's playlists form and its insert; an album's
// favourite action, which toggles it in My Albums.
// Errors are answered as error objects with status 200, as the API does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AirableServer : StandInServer
    {
        private readonly object lockObj = new object();
        private readonly JObject data;
        private readonly JObject objects;
        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private bool deezerSignedIn;

        public AirableServer() : base("meta.airable.io")
        {
            data = JObject.Parse(File.ReadAllText(DataFile("airable.json")));
            objects = (JObject)data["objects"];
        }

        public override bool Serves(Uri uri) => uri.Host.EndsWith(".airable.io", StringComparison.OrdinalIgnoreCase);

        /// <summary>Makes every V1 access token issued so far invalid.</summary>
        public void ExpireAccessTokens()
        {
            lock (lockObj) { accessTokens.Clear(); }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var q = request.QueryString;
            lock (lockObj)
            {
                if (path == "deezer/oauth/authorize")
                {
                    deezerSignedIn = true;
                    response.Redirect(q["return"]);
                    return Task.CompletedTask;
                }
                if (path.StartsWith("deezer"))
                {
                    if (request.Headers["Authorization"] == null)
                        Reply(response, 403, null);
                    else
                        Send(response, Deezer(path, q));
                    return Task.CompletedTask;
                }
                if (path == "authentication" && request.HttpMethod == "POST")
                {
                    var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                    var token = Guid.NewGuid().ToString("N");
                    if (!string.IsNullOrEmpty(form["device"]) && !string.IsNullOrEmpty(form["signature"]))
                        accessTokens.Add(token);
                    Send(response, new JObject { ["id"] = Id("airable", "accesstoken"), ["token"] = token, ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                    return Task.CompletedTask;
                }
                var credentials = request.Headers["Authorization"]?.Split(' ').Last();
                var accessToken = credentials == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(credentials)).Split(':')[0];
                if (!accessTokens.Contains(accessToken ?? ""))
                    Send(response, Error("airable", "authentication", "Invalid access token"));
                else if (path == "airable/radios/search" && q["q"] != null)
                    Send(response, Listing("airable.radios", "search", objects.Properties().Where(p => (string)p.Value["id"][1] == "radio" && ((string)p.Value["title"]).IndexOf(q["q"], StringComparison.OrdinalIgnoreCase) >= 0).Select(p => p.Name)));
                else
                    Send(response, Object(path) ?? Error("airable.radios", "not-found", "No such entry: " + path));
            }
            return Task.CompletedTask;
        }

        private JObject Deezer(string path, System.Collections.Specialized.NameValueCollection q)
        {
            var service = (JObject)data["deezer"];
            switch (path)
            {
                case "deezer":
                    var result = new JObject
                    {
                        ["id"] = Id("deezer", "service"), ["title"] = service["title"], ["caption"] = service["caption"], ["description"] = service["description"],
                        ["actions"] = new JObject { ["authentication"] = new JObject { ["status"] = deezerSignedIn ? "authenticated" : "unauthenticated",
                            ["actions"] = new JObject { [deezerSignedIn ? "logout" : "login"] = new JObject { ["title"] = "Sign in", ["url"] = deezerSignedIn ? "deezer/logout" : "deezer/login" } } } },
                        ["search"] = new JObject { ["id"] = Id("deezer", "form", "search"), ["title"] = "Search", ["url"] = "deezer/search",
                            ["fields"] = new JArray(new JObject { ["name"] = "q", ["type"] = "text" }), ["buttons"] = new JArray(new JObject { ["title"] = "Search", ["type"] = "submit" }) },
                        ["content"] = new JObject { ["entries"] = deezerSignedIn ? service["root"].DeepClone() : new JArray() },
                    };
                    if (deezerSignedIn)
                        result["account"] = service["account"].DeepClone();
                    return Fill(result, path, true);
                case "deezer/oauth/start":
                    return Fill(new JObject { ["id"] = Id("deezer", "redirect"), ["url"] = "deezer/oauth/authorize?return=" + Uri.EscapeDataString(q["return"]) }, path, false);
                case "deezer/logout":
                    deezerSignedIn = false;
                    return Fill(new JObject { ["id"] = Id("deezer", "action", "account-deauthenticate"), ["title"] = "Signed out" }, path, false);
                case "deezer/login":
                    return Object(path);
            }
            if (!deezerSignedIn)
                return Error("deezer", "authentication", "Sign in to Deezer first");
            var playlists = objects.Properties().Where(p => p.Name.StartsWith("deezer/playlist/")).ToList();
            var parts = path.Split('/');
            if (parts.Length == 4 && parts[1] == "track" && parts[3] == "playlists")
            {
                var options = new JObject(playlists.Select(p => new JProperty((string)p.Value["id"][2], new JObject { ["title"] = p.Value["title"], ["images"] = new JArray() })));
                return Fill(new JObject
                {
                    ["id"] = Id("deezer", "form", "playlist-selection"), ["title"] = "Add to playlist", ["url"] = path + "/insert",
                    ["fields"] = new JArray(new JObject { ["name"] = "title", ["type"] = "text", ["title"] = "New playlist" },
                        new JObject { ["name"] = "playlist", ["type"] = "select", ["title"] = "Playlist", ["options"] = options }),
                }, path, false);
            }
            if (parts.Length == 4 && parts[1] == "album" && parts[3] == "favourite" && objects["deezer/album/" + parts[2]] != null)
            {
                // The action's URL toggles: the album joins My Albums, or leaves it when it is there.
                var album = "deezer/album/" + parts[2];
                var favourites = (JArray)objects["deezer/albums"]["content"]["entries"];
                var held = favourites.FirstOrDefault(e => (string)e == album);
                if (held == null)
                    favourites.Add(album);
                else
                    held.Remove();
                return new JObject { ["id"] = Id("deezer", "action", held == null ? "collection-insert" : "collection-remove"), ["status"] = "success" };
            }
            if (parts.Length == 5 && parts[1] == "track" && parts[4] == "insert")
            {
                var track = "deezer/track/" + parts[2];
                var playlist = q["playlist"] != null ? objects["deezer/playlist/" + q["playlist"]] : null;
                if (playlist == null && !string.IsNullOrEmpty(q["title"]))
                {
                    var id = "p" + (400 + playlists.Count + 1);
                    playlist = objects["deezer/playlist/" + id] = new JObject { ["id"] = Id("deezer", "playlist", id), ["title"] = q["title"], ["images"] = new JArray(), ["content"] = new JObject { ["entries"] = new JArray() } };
                }
                if (objects[track] == null || playlist == null)
                    return new JObject { ["id"] = Id("deezer", "action", "playlist-insert"), ["status"] = "failure" };
                ((JArray)playlist["content"]["entries"]).Add(track);
                return new JObject { ["id"] = Id("deezer", "action", "playlist-insert"), ["status"] = "success",
                    ["message"] = new JObject { ["id"] = Id("deezer", "message", "playlist-insert"), ["title"] = "Added", ["description"] = "Added to " + playlist["title"] } };
            }
            return Object(path) ?? Error("deezer", "not-found", "No such entry: " + path);
        }

        private JObject Object(string path)
        {
            return objects[path] is JObject o ? Fill((JObject)o.DeepClone(), path, true) : null;
        }

        /// <summary>
        /// Sets the object's url to its path when it has none, and lists the objects its content names (without their content).
        /// </summary>
        private JObject Fill(JObject o, string path, bool withContent)
        {
            if (o["url"] == null)
                o["url"] = path;
            // A favourite album offers its collection action as a removal.
            if (o["actions"]?["collection"]?["actions"] is JObject collection && collection.Properties().FirstOrDefault() is JProperty action)
                action.Replace(new JProperty(((JArray)objects["deezer/albums"]["content"]["entries"]).Any(e => (string)e == path) ? "remove" : "insert", action.Value));
            if (!withContent)
                o.Remove("content");
            else if (o["content"]?["entries"] is JArray entries)
                o["content"]["entries"] = new JArray(entries.Select(e => e.Type == JTokenType.String ? Fill((JObject)objects[(string)e].DeepClone(), (string)e, false) : e));
            return o;
        }

        private JObject Listing(string service, string itemId, IEnumerable<string> entries)
        {
            return Fill(new JObject { ["id"] = Id(service, "listing", itemId), ["title"] = itemId, ["images"] = new JArray(), ["content"] = new JObject { ["entries"] = new JArray(entries) } }, "airable/radios/" + itemId, true);
        }

        private static JObject Error(string service, string itemId, string message)
        {
            return new JObject { ["id"] = Id(service, "error", itemId), ["message"] = message };
        }

        private static JArray Id(params string[] parts) => new JArray(parts);

        /// <summary>
        /// Answers with the object, every url in it made absolute on this server.
        /// </summary>
        private void Send(HttpListenerResponse response, JObject body)
        {
            foreach (var url in body.Descendants().OfType<JProperty>().Where(p => p.Name == "url" && p.Value.Type == JTokenType.String && !((string)p.Value).StartsWith("http")).ToList())
                url.Value = BaseUri + (string)url.Value;
            Reply(response, 200, body);
        }
    }
}
