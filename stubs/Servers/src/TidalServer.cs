// Stand-in of the Tidal web API and its sign-in (api., api.stage. and auth.tidal.example, all under /v1/), serving a
// small catalogue from data/tidal.json: browse roots (featured, rising, genres, moods) and their albums, tracks,
// playlists and artists; albums, artists, playlists and their tracks; the signed-in user's favourites, playlists (edits
// checked against the playlist's ETag) and mixes; searches and top hits. Every API request needs a bearer token.
// Sign-in is a plain stand-in that issues tokens: the OAuth device flow (oauth2/device_authorization, then polling
// oauth2/token until the user code is signed in with SignIn or GET /link/{userCode}), the browser flow (GET authorize,
// also on login.tidal.example, redirects with a code) and refresh. ExpireAccessTokens makes every access token issued so far expire.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class TidalServer : StandInServer
    {
        private readonly object lockObj = new object();
        private readonly JObject data;
        private readonly JObject user;
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, string> deviceCodes = new Dictionary<string, string>();
        private readonly HashSet<string> signedInUserCodes = new HashSet<string>();
        private readonly HashSet<string> loginCodes = new HashSet<string>();
        private readonly Dictionary<string, int> playlistVersions = new Dictionary<string, int>();
        private readonly Dictionary<string, List<(string Id, DateTime Created)>> favourites = new Dictionary<string, List<(string, DateTime)>>();

        public TidalServer() : base("api.tidal.example", "api.stage.tidal.example", "auth.tidal.example", "login.tidal.example")
        {
            data = JObject.Parse(File.ReadAllText(DataFile("tidal.json")));
            user = (JObject)data["user"];
            foreach (var kind in new[] { "albums", "artists", "tracks", "playlists" })
            {
                favourites[kind] = data["favourites"][kind].Select(id => ((string)id, DateTime.UtcNow.AddDays(-1))).ToList();
            }
        }

        /// <summary>The user signs in on the verification page with the code the device shows.</summary>
        public void SignIn(string userCode)
        {
            lock (lockObj) { signedInUserCodes.Add(userCode); }
        }

        public void ExpireAccessTokens()
        {
            lock (lockObj)
            {
                foreach (var token in accessTokens.Keys.ToList()) accessTokens[token] = DateTime.MinValue;
            }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            path = path.StartsWith("v1/") ? path.Substring(3) : path;
            var form = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : new NameValueCollection();
            lock (lockObj)
            {
                if (path == "oauth2/device_authorization") DeviceAuthorization(response);
                else if (path == "oauth2/token") Token(form, response);
                else if (path.StartsWith("link/")) { SignIn(path.Substring(5)); Reply(response, 200, new JObject { ["signedIn"] = true }); }
                else if (path == "authorize") Authorize(request, response);
                else if (!IsAuthorised(request)) Reply(response, 401, new JObject { ["status"] = 401, ["subStatus"] = 11003, ["userMessage"] = "The token has expired." });
                else Api(request.HttpMethod, path.Split('/'), request, form, response);
            }
            return Task.CompletedTask;
        }

        private void DeviceAuthorization(HttpListenerResponse response)
        {
            var deviceCode = Guid.NewGuid().ToString();
            var userCode = new string(Guid.NewGuid().ToString("N").Take(5).ToArray()).ToUpperInvariant();
            deviceCodes[deviceCode] = userCode;
            Reply(response, 200, new JObject
            {
                ["deviceCode"] = deviceCode, ["userCode"] = userCode, ["verificationUri"] = "link.tidal.example",
                ["verificationUriComplete"] = "link.tidal.example/" + userCode, ["expiresIn"] = 300, ["interval"] = 1
            });
        }

        private void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            var code = Guid.NewGuid().ToString("N");
            loginCodes.Add(code);
            response.Redirect(request.QueryString["redirect_uri"] + "?code=" + code);
        }

        private void Token(NameValueCollection form, HttpListenerResponse response)
        {
            string userCode;
            var grant = form["grant_type"];
            var granted = grant == "urn:ietf:params:oauth:grant-type:device_code" ? deviceCodes.TryGetValue(form["device_code"] ?? "", out userCode) && signedInUserCodes.Contains(userCode)
                : grant == "authorization_code" ? loginCodes.Remove(form["code"] ?? "")
                : grant == "refresh_token" && refreshTokens.Contains(form["refresh_token"] ?? "");
            if (!granted)
            {
                var pending = grant == "urn:ietf:params:oauth:grant-type:device_code" && deviceCodes.ContainsKey(form["device_code"] ?? "");
                Reply(response, 400, new JObject { ["error"] = pending ? "authorization_pending" : "invalid_grant", ["error_description"] = pending ? "Not signed in yet" : "Unknown code or token" });
                return;
            }
            if (grant != "refresh_token") deviceCodes.Remove(form["device_code"] ?? "");
            var accessToken = "at-" + Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = DateTime.UtcNow.AddHours(1);
            var token = new JObject { ["access_token"] = accessToken, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["user_id"] = user["id"] };
            if (grant != "refresh_token")
            {
                var refreshToken = "rt-" + Guid.NewGuid().ToString("N");
                refreshTokens.Add(refreshToken);
                token["refresh_token"] = refreshToken;
            }
            Reply(response, 200, token);
        }

        private bool IsAuthorised(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            DateTime expiry;
            return header.StartsWith("Bearer ") && accessTokens.TryGetValue(header.Substring(7), out expiry) && expiry > DateTime.UtcNow;
        }

        private void Api(string method, string[] p, HttpListenerRequest request, NameValueCollection form, HttpListenerResponse response)
        {
            var query = request.QueryString;
            var browse = (JObject)data["browse"];
            string uid = (string)user["id"];
            if (p[0] == "sessions")
                Reply(response, 200, new JObject { ["sessionId"] = Guid.NewGuid().ToString(), ["userId"] = user["id"], ["countryCode"] = user["countryCode"], ["username"] = user["username"] });
            else if (method == "GET" && p.Length == 1 && browse[p[0]] != null)
                Reply(response, 200, new JArray(browse[p[0]].Select(r => new JObject
                {
                    ["name"] = r["name"], ["path"] = r["path"], ["image"] = r["image"], ["hasAlbums"] = r["albums"].Any(),
                    ["hasTracks"] = r["tracks"].Any(), ["hasPlaylists"] = r["playlists"].Any(), ["hasArtists"] = r["artists"].Any()
                })));
            else if (method == "GET" && p.Length == 3 && browse[p[0]] != null)
            {
                var root = browse[p[0]].FirstOrDefault(r => (string)r["path"] == p[1]);
                if (root == null || root[p[2]] == null) Reply(response, 404, null);
                else Page(response, query, root[p[2]].Select(id => Item(p[2], (string)id)));
            }
            else if (p[0] == "albums" && p.Length >= 2 && Album(p[1]) != null)
            {
                if (p.Length == 2) Reply(response, 200, AlbumJson(Album(p[1])));
                else if (p[2] == "tracks") Page(response, query, Tracks().Where(t => (string)t["albumId"] == p[1]).Select(TrackJson));
                else Reply(response, 404, null);
            }
            else if (p[0] == "artists" && p.Length >= 2 && Artist(p[1]) != null)
                ArtistRequest(response, query, Artist(p[1]), p.Length > 2 ? p[2] : null);
            else if (p[0] == "playlists" && p.Length >= 2 && Playlist(p[1]) != null)
                PlaylistRequest(method, p, request, form, response, query, Playlist(p[1]));
            else if (p[0] == "users" && p.Length >= 3 && p[1] == uid)
                UserRequest(method, p, form, response, query);
            else if (p[0] == "pages" && p[1] == "my_collection_my_mixes")
                Reply(response, 200, new JObject { ["rows"] = new JArray(new JObject { ["modules"] = new JArray(new JObject
                {
                    ["type"] = "MIX_LIST", ["pagedList"] = new JObject { ["items"] = new JArray(data["mixes"].Select(MixJson)) }
                }) }) });
            else if (p[0] == "mixes" && p.Length == 3 && data["mixes"].Any(m => (string)m["id"] == p[1]))
                Page(response, query, data["mixes"].First(m => (string)m["id"] == p[1])["tracks"].Select(id => new JObject { ["item"] = Item("tracks", (string)id), ["type"] = "track" }));
            else if (p[0] == "search" && p.Length == 2)
                Search(response, query, p[1]);
            else if (p[0] == "tracks" && p.Length == 3 && p[2] == "radio")
                Page(response, query, Tracks().Where(t => (string)t["id"] != p[1]).Select(TrackJson));
            else
                Reply(response, 404, new JObject { ["status"] = 404, ["userMessage"] = "Not found" });
        }

        private void ArtistRequest(HttpListenerResponse response, NameValueCollection query, JObject artist, string what)
        {
            var id = (string)artist["id"];
            var byArtist = data["albums"].Where(a => (string)a["artist"]["id"] == id);
            if (what == null) Reply(response, 200, ArtistJson(artist));
            else if (what == "bio") Reply(response, artist["bio"] == null ? 404 : 200, artist["bio"]);
            else if (what == "toptracks") Page(response, query, Tracks().Where(t => (string)t["artistId"] == id).Select(TrackJson));
            else if (what == "albums")
            {
                var filter = query["filter"] ?? "ALL";
                var albums = filter == "ALBUMS" ? byArtist.Where(a => (string)a["type"] == "ALBUM")
                    : filter == "EPSANDSINGLES" ? byArtist.Where(a => (string)a["type"] == "EP" || (string)a["type"] == "SINGLE")
                    : filter == "COMPILATIONS" ? data["albums"].Where(a => (string)a["type"] == "COMPILATION" && Tracks().Any(t => (string)t["artistId"] == id && (string)t["albumId"] == (string)a["id"]))
                    : byArtist;
                Page(response, query, albums.Select(a => AlbumJson((JObject)a)));
            }
            else if (what == "similar" || what == "related" || what == "influencers")
                Page(response, query, (artist[what] ?? new JArray()).Select(a => ArtistJson(Artist((string)a))));
            else Reply(response, 404, null);
        }

        private void PlaylistRequest(string method, string[] p, HttpListenerRequest request, NameValueCollection form, HttpListenerResponse response, NameValueCollection query, JObject playlist)
        {
            var uuid = (string)playlist["uuid"];
            var tracks = (JArray)playlist["tracks"];
            if (method == "GET" && p.Length == 2) ReplyPlaylist(response, 200, playlist);
            else if (method == "GET" && p.Length == 3 && p[2] == "tracks") Page(response, query, tracks.Select(id => Item("tracks", (string)id)));
            else if ((string)playlist["creator"]["id"] != (string)user["id"]) Reply(response, 403, new JObject { ["userMessage"] = "Not the owner" });
            else if (method == "DELETE" && p.Length == 2) { ((JArray)data["playlists"]).Remove(playlist); Reply(response, 204, null); }
            else if (request.Headers["If-None-Match"] != ETag(uuid)) Reply(response, 412, new JObject { ["userMessage"] = "The playlist has changed" });
            else
            {
                if (p.Length == 2)
                {
                    if (form["title"] != null) playlist["title"] = form["title"];
                    if (form["description"] != null) playlist["description"] = form["description"];
                }
                else if (method == "POST" && p.Length == 3)
                {
                    var ids = (form["itemIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (ids.Any(id => Tracks().All(t => (string)t["id"] != id))) { Reply(response, 404, new JObject { ["userMessage"] = "Track not found" }); return; }
                    var at = form["toIndex"] == null ? tracks.Count : Math.Min(int.Parse(form["toIndex"]), tracks.Count);
                    foreach (var id in ids.Reverse()) tracks.Insert(at, int.Parse(id));
                }
                else if (p.Length == 4)
                {
                    var range = p[3].Split(',').Select(int.Parse).ToArray();
                    if (method == "DELETE") for (var i = 0; i < range[1] && range[0] < tracks.Count; i++) tracks.RemoveAt(range[0]);
                    else
                    {
                        var item = tracks[range[0]];
                        tracks.RemoveAt(range[0]);
                        tracks.Insert(Math.Min(int.Parse(form["toIndex"]), tracks.Count), item);
                    }
                }
                playlistVersions[uuid] = Version(uuid) + 1;
                playlist["lastUpdated"] = DateTime.UtcNow.ToString("o");
                ReplyPlaylist(response, 200, playlist);
            }
        }

        private void UserRequest(string method, string[] p, NameValueCollection form, HttpListenerResponse response, NameValueCollection query)
        {
            if (p[2] == "subscription") Reply(response, 200, data["subscription"]);
            else if (p[2] == "playlists" && method == "GET")
                Page(response, query, data["playlists"].Where(pl => (string)pl["creator"]["id"] == (string)user["id"]).Select(pl => PlaylistJson((JObject)pl)));
            else if (p[2] == "playlists" && method == "POST")
            {
                var playlist = new JObject
                {
                    ["uuid"] = Guid.NewGuid().ToString(), ["title"] = form["title"], ["description"] = form["description"] ?? "", ["type"] = "USER",
                    ["creator"] = new JObject { ["id"] = user["id"] }, ["created"] = DateTime.UtcNow.ToString("o"), ["lastUpdated"] = DateTime.UtcNow.ToString("o"), ["tracks"] = new JArray()
                };
                ((JArray)data["playlists"]).Add(playlist);
                ReplyPlaylist(response, 201, playlist);
            }
            else if (p[2] == "favorites" && p.Length == 4 && p[3] == "ids")
                Reply(response, 200, new JObject
                {
                    ["ALBUM"] = new JArray(favourites["albums"].Select(f => int.Parse(f.Id))), ["ARTIST"] = new JArray(favourites["artists"].Select(f => int.Parse(f.Id))),
                    ["TRACK"] = new JArray(favourites["tracks"].Select(f => int.Parse(f.Id))), ["PLAYLIST"] = new JArray(favourites["playlists"].Select(f => f.Id))
                });
            else if (p[2] == "favorites" && p.Length >= 4 && favourites.ContainsKey(p[3]))
            {
                var kind = p[3];
                var list = favourites[kind];
                if (method == "GET") Page(response, query, list.OrderByDescending(f => f.Created).Select(f => new JObject { ["created"] = f.Created.ToString("o"), ["item"] = Item(kind, f.Id) }));
                else if (method == "DELETE" && p.Length == 5) { list.RemoveAll(f => f.Id == p[4]); Reply(response, 200, null); }
                else
                {
                    var id = form[kind == "playlists" ? "uuid" : kind.TrimEnd('s') + "Id"];
                    if (id == null || Item(kind, id) == null) { Reply(response, 404, null); return; }
                    if (list.All(f => f.Id != id)) list.Add((id, DateTime.UtcNow));
                    Reply(response, 200, null);
                }
            }
            else Reply(response, 404, null);
        }

        private void Search(HttpListenerResponse response, NameValueCollection query, string kind)
        {
            var term = (query["query"] ?? "").Trim().ToLowerInvariant();
            if (term.Length == 0)
            {
                Reply(response, 400, new JObject { ["status"] = 400, ["userMessage"] = "query must not be empty" });
                return;
            }
            Func<string, IEnumerable<JObject>> matches = k => (k == "artists" ? data["artists"] : k == "playlists" ? data["playlists"] : k == "albums" ? data["albums"] : data["tracks"])
                .Where(o => ((string)(o["title"] ?? o["name"])).ToLowerInvariant().Contains(term)).Select(o => Item(k, (string)(o["uuid"] ?? o["id"])));
            if (kind == "top-hits")
                Reply(response, 200, new JObject { ["topHits"] = new JArray(new[] { "tracks", "albums", "artists", "playlists" }
                    .SelectMany(k => matches(k).Select(v => new JObject { ["type"] = k.ToUpperInvariant(), ["value"] = v }))) });
            else Page(response, query, matches(kind));
        }

        private IEnumerable<JObject> Tracks() => data["tracks"].Cast<JObject>();
        private JObject Album(string id) => (JObject)data["albums"].FirstOrDefault(a => (string)a["id"] == id);
        private JObject Artist(string id) => (JObject)data["artists"].FirstOrDefault(a => (string)a["id"] == id);
        private JObject Playlist(string uuid) => (JObject)data["playlists"].FirstOrDefault(a => (string)a["uuid"] == uuid);

        private JObject Item(string kind, string id)
        {
            var item = kind == "albums" ? Album(id) : kind == "artists" ? Artist(id) : kind == "playlists" ? Playlist(id) : Tracks().FirstOrDefault(t => (string)t["id"] == id);
            return item == null ? null : kind == "albums" ? AlbumJson(item) : kind == "artists" ? ArtistJson(item) : kind == "playlists" ? PlaylistJson(item) : TrackJson(item);
        }

        private JObject ArtistJson(JObject artist)
        {
            return new JObject { ["id"] = artist["id"], ["name"] = artist["name"], ["picture"] = artist["picture"], ["popularity"] = artist["popularity"],
                ["mixes"] = new JObject { ["ARTIST_MIX"] = "mix-a" + artist["id"] } };
        }

        private JObject AlbumJson(JObject album)
        {
            var json = (JObject)album.DeepClone();
            var tracks = Tracks().Where(t => (string)t["albumId"] == (string)album["id"]).ToList();
            json["numberOfTracks"] = tracks.Count;
            json["duration"] = tracks.Sum(t => (int)t["duration"]);
            json["artists"] = new JArray(album["artist"].DeepClone());
            json["streamReady"] = json["allowStreaming"] = true;
            return json;
        }

        private JObject TrackJson(JObject track)
        {
            var album = Album((string)track["albumId"]);
            var artist = ArtistJson(Artist((string)track["artistId"]));
            var json = new JObject
            {
                ["id"] = track["id"], ["title"] = track["title"], ["duration"] = track["duration"], ["trackNumber"] = track["trackNumber"], ["volumeNumber"] = track["volumeNumber"],
                ["streamReady"] = track["streamReady"] ?? new JValue(true), ["allowStreaming"] = true, ["streamStartDate"] = track["streamStartDate"] ?? new JValue("2020-01-01T00:00:00Z"),
                ["releaseDate"] = album["releaseDate"], ["artist"] = artist, ["artists"] = new JArray(artist),
                ["album"] = new JObject { ["id"] = album["id"], ["title"] = album["title"], ["cover"] = album["cover"] }, ["mediaMetadata"] = album["mediaMetadata"]
            };
            if (track["mix"] != null) json["mixes"] = new JObject { ["TRACK_MIX"] = track["mix"] };
            return json;
        }

        private JObject PlaylistJson(JObject playlist)
        {
            var json = (JObject)playlist.DeepClone();
            var tracks = ((JArray)json["tracks"]).Select(id => Tracks().First(t => (string)t["id"] == (string)id)).ToList();
            json.Remove("tracks");
            json["numberOfTracks"] = tracks.Count;
            json["duration"] = tracks.Sum(t => (int)t["duration"]);
            return json;
        }

        private static JObject MixJson(JToken mix)
        {
            Func<int, JObject> image = size => new JObject { ["width"] = size, ["height"] = size, ["url"] = $"https://resources.tidal.example/images/mixes/{mix["id"]}/{size}.jpg" };
            return new JObject { ["id"] = mix["id"], ["title"] = mix["title"], ["subTitle"] = mix["subTitle"], ["mixType"] = mix["mixType"],
                ["images"] = new JObject { ["SMALL"] = image(320), ["MEDIUM"] = image(640), ["LARGE"] = image(1500) } };
        }

        private int Version(string uuid) => playlistVersions.TryGetValue(uuid, out var version) ? version : 1;
        private string ETag(string uuid) => $"\"{Version(uuid)}\"";

        private void ReplyPlaylist(HttpListenerResponse response, int status, JObject playlist)
        {
            response.Headers["ETag"] = ETag((string)playlist["uuid"]);
            Reply(response, status, PlaylistJson(playlist));
        }

        private static void Page(HttpListenerResponse response, NameValueCollection query, IEnumerable<JObject> items)
        {
            var all = items.ToList();
            int offset, limit;
            offset = int.TryParse(query["offset"], out offset) ? offset : 0;
            limit = int.TryParse(query["limit"], out limit) ? limit : 10;
            Reply(response, 200, new JObject { ["limit"] = limit, ["offset"] = offset, ["totalNumberOfItems"] = all.Count, ["items"] = new JArray(all.Skip(offset).Take(limit)) });
        }
    }
}
