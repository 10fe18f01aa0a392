// Stand-in of the Qobuz catalogue API (www.qobuz.com/api.json/0.2/), answered from data/qobuz.json: user/login (login and
// MD5 of the password), genres, featured albums, playlists and artists (by genre), albums, artists and the lists of
// their page, playlists and their tracks, catalogue search and most-popular, the signed-in user's favourites (and their
// ids), playlists (create, add, move and remove tracks, rename, delete, subscribe) and purchases, and track file URLs.
// Every request needs an app_id; the user's calls need a user_auth_token the stand-in issued (401 otherwise).
// ExpireTokens refuses every token issued so far.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Answers every request from one JSON document that is read when the server is built and held
    /// only in memory. The user's calls change that document, so favourites, subscriptions and
    /// playlist edits show in later answers from the same instance and are lost with it. Albums,
    /// tracks, artists and playlists are answered as deep copies with their artist, genre, album
    /// and track references filled in. Handle holds lockObj around the token check and the Api
    /// call, so requests touching the shared data are answered one at a time.
    /// </summary>
    public class QobuzServer : StandInServer
    {
        private const string kPrefix = "/api.json/0.2/";
        private const long kFavouritedAt = 1718000000;
        private readonly object lockObj = new object();
        private readonly JObject data;
        private readonly HashSet<string> tokens = new HashSet<string>();

        public QobuzServer() : base("www.qobuz.com")
        {
            data = JObject.Parse(File.ReadAllText(DataFile("qobuz.json")));
        }

        /// <summary>A user auth token, as the device gets one by logging the user in.</summary>
        public string IssueToken()
        {
            lock (lockObj)
            {
                var token = "uat-" + Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return token;
            }
        }

        public void ExpireTokens()
        {
            lock (lockObj) { tokens.Clear(); }
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var q = request.QueryString;
            var path = request.Url.AbsolutePath;
            var method = path.StartsWith(kPrefix) ? path.Substring(kPrefix.Length) : path;
            var user = data["user"];
            var forUser = method.StartsWith("favorite/") || method.StartsWith("purchase/") || method == "track/getFileUrl"
                || (method.StartsWith("playlist/") && method != "playlist/get" && method != "playlist/getFeatured");
            // Only the presence of app_id is checked, so any non-empty value passes, whereas the
            // real service also refuses an app_id it does not know.
            if (string.IsNullOrEmpty(q["app_id"]))
            {
                Error(response, 400, "app_id parameter missing");
                return Task.CompletedTask;
            }
            if (method == "user/login")
            {
                var known = (string)user["login"] == q["username"] && Md5((string)user["password"]) == q["password"];
                if (known) Reply(response, 200, new JObject { ["user"] = new JObject { ["id"] = user["id"], ["login"] = user["login"] }, ["user_auth_token"] = IssueToken() });
                else Error(response, 401, "Invalid username/email and password combination");
                return Task.CompletedTask;
            }
            lock (lockObj)
            {
                if (forUser && !tokens.Contains(q["user_auth_token"] ?? ""))
                {
                    Error(response, 401, "User authentication is required.");
                    return Task.CompletedTask;
                }
                JObject body;
                try { body = Api(method, q); }
                catch (InvalidOperationException) { body = null; }
                if (body == null) Error(response, 404, "No such method or item");
                else if (body["code"] != null) Error(response, (int)body["code"], (string)body["message"]);
                else Reply(response, 200, body);
            }
            return Task.CompletedTask;
        }

        private JObject Api(string method, NameValueCollection q)
        {
            var favourites = (JObject)data["favourites"];
            var genres = (q["genre_id"] ?? q["genre_ids"])?.Split(',');
            var user = new JObject { ["user"] = new JObject { ["id"] = data["user"]["id"], ["login"] = data["user"]["login"] } };
            switch (method)
            {
                case "genre/list":
                    return Page("genres", data["genres"], q);
                case "album/getFeatured":
                    return Page("albums", Ids(data["featured"]["albums"][q["type"] ?? ""]).Select(id => Album(id)).Where(a => genres == null || genres.Contains((string)a["genre"]["id"])), q);
                case "playlist/getFeatured":
                    return Page("playlists", Ids(data["featured"]["playlists"][q["type"] ?? ""]).Select(id => Playlist(id)).Where(p => genres == null || p["genres"].Any(g => genres.Contains((string)g["id"]))), q);
                case "catalog/getFeatured":
                    return Page("artists", data["albums"].Where(a => genres == null || genres.Contains((string)a["genre"])).Select(a => (string)a["artist"]).Distinct().Select(Artist), q);
                case "album/get":
                    return Album(q["album_id"], q);
                case "playlist/get":
                    return Playlist(q["playlist_id"], q["extra"] == "tracks" ? q : null);
                case "artist/get":
                    return ArtistPage(q["artist_id"], q);
                case "artist/getSimilarArtists":
                    return Page("artists", Ids(Find("artists", q["artist_id"])["similar_artist_ids"]).Select(Artist), q);
                case "catalog/search":
                    if (string.IsNullOrEmpty(q["query"])) return new JObject { ["code"] = 400, ["message"] = "query parameter missing" };
                    return Page(q["type"], Search(q["type"], q["query"]), q);
                case "most-popular/get":
                    var items = new[] { "artists", "albums", "tracks" }.SelectMany(type => Search(type, q["query"] ?? "").Select(c => new JObject { ["type"] = type, ["content"] = c }));
                    return new JObject { ["most_popular"] = new JObject { ["items"] = new JArray(items) } };
                case "favorite/getUserFavorites":
                    var favourite = Ids(favourites[q["type"] ?? ""]).Select(id => Item(q["type"], id)).ToList();
                    favourite.ForEach(f => f["favorited_at"] = kFavouritedAt);
                    return With(Page(q["type"], favourite, q), user);
                case "favorite/getUserFavoriteIds":
                    return new JObject { ["albums"] = favourites["albums"], ["artists"] = favourites["artists"], ["tracks"] = favourites["tracks"] };
                case "favorite/create":
                case "favorite/delete":
                    foreach (var type in new[] { "album", "artist", "track" })
                        Edit((JArray)favourites[type + "s"], q[type + "_ids"], method == "favorite/create");
                    return new JObject { ["status"] = "success" };
                case "playlist/getUserPlaylists":
                    var mine = q["filter"] == "subscriber" ? Ids(favourites["playlists"]) : data["playlists"].Where(p => p["owner"]["id"].Equals(data["user"]["id"])).Select(p => (string)p["id"]);
                    return With(Page("playlists", mine.Select(id => Playlist(id)), q), user);
                case "playlist/subscribe":
                case "playlist/unsubscribe":
                    Edit((JArray)favourites["playlists"], q["playlist_id"], method == "playlist/subscribe");
                    return new JObject { ["status"] = "success" };
                case "playlist/create":
                    var created = new JObject { ["id"] = data["playlists"].Max(p => (long)p["id"]) + 1, ["name"] = q["name"], ["description"] = q["description"] ?? "",
                        ["owner"] = new JObject { ["id"] = data["user"]["id"], ["name"] = "listener" }, ["genres"] = new JArray(), ["tracks"] = new JArray(),
                        ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["updated_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                    ((JArray)data["playlists"]).Add(created);
                    Edit((JArray)created["tracks"], q["track_ids"], true);
                    return Playlist((string)created["id"]);
                case "playlist/addTracks":
                case "playlist/update":
                case "playlist/delete":
                case "playlist/deleteTracks":
                case "playlist/updateTracksPosition":
                    var playlist = Find("playlists", q["playlist_id"]);
                    if (!playlist["owner"]["id"].Equals(data["user"]["id"])) return new JObject { ["code"] = 403, ["message"] = "Not the owner of the playlist" };
                    if (method == "playlist/delete") playlist.Remove();
                    else if (method == "playlist/update") foreach (var field in new[] { "name", "description" }.Where(f => q[f] != null)) playlist[field] = q[field];
                    else if (method != "playlist/addTracks") Move((JArray)playlist["tracks"], q["playlist_id"], q["playlist_track_ids"], method == "playlist/deleteTracks" ? null : int.Parse(q["insert_before"]));
                    else foreach (var id in q["track_ids"].Split(',')) ((JArray)playlist["tracks"]).Add(long.Parse(id));
                    playlist["updated_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    return new JObject { ["status"] = "success" };
                case "purchase/getUserPurchases":
                    var bought = Ids(data["purchases"][q["type"] ?? ""]).Select(id => Item(q["type"], id)).ToList();
                    bought.ForEach(b => b["purchased_at"] = kFavouritedAt);
                    return With(Page(q["type"], bought, q), user);
                case "track/getFileUrl":
                    var track = Track(q["track_id"]);
                    // No request signature or timestamp is checked here, whereas the real service
                    // refuses getFileUrl without a valid request_sig. The URL is on a reserved
                    // .example host, so no audio can be downloaded from it.
                    return new JObject { ["track_id"] = track["id"], ["format_id"] = q["format_id"] ?? "27", ["mime_type"] = "audio/flac", ["sample"] = !(bool)track["streamable"],
                        ["url"] = $"https://streaming.qobuz.example/file/{track["id"]}.flac" };
                default:
                    return null;
            }
        }

        private JObject ArtistPage(string id, NameValueCollection q)
        {
            var artist = Artist(id);
            var albums = data["albums"].Where(a => (string)a["artist"] == id).Select(a => Album((string)a["id"])).ToList();
            var tracks = data["tracks"].Where(t => (string)t["performer"] == id).Select(t => Track((string)t["id"]));
            switch (q["extra"])
            {
                case "albums": return With(artist, Page("albums", albums, q));
                case "playlists": return With(artist, new JObject { ["playlists"] = new JArray(Page("tracks", tracks, q)) });
                case "tracks_appears_on": return With(artist, new JObject { ["tracks_appears_on"] = Page("tracks", tracks, q)["tracks"] });
                case "albums_with_last_release": return With(artist, new JObject { ["album_last_release"] = albums.OrderBy(a => (string)a["release_date_original"]).LastOrDefault() });
                default: return artist;
            }
        }

        private IEnumerable<JObject> Search(string type, string query)
        {
            var field = type == "artists" || type == "playlists" ? "name" : "title";
            return data[type ?? ""]?.Where(e => ((string)e[field]).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).Select(e => Item(type, (string)e["id"])) ?? new JObject[0];
        }

        private JObject Item(string type, string id)
        {
            return type == "albums" ? Album(id) : type == "artists" ? Artist(id) : type == "tracks" ? Track(id) : Playlist(id);
        }

        private JObject Album(string id, NameValueCollection tracksPage = null)
        {
            var album = (JObject)Find("albums", id).DeepClone();
            var trackIds = Ids(album["tracks"]).ToList();
            album["artist"] = ArtistRef((string)album["artist"]);
            album["genre"] = Find("genres", (string)album["genre"]).DeepClone();
            album["image"] = new JObject { ["thumbnail"] = Image("covers", id, 50), ["small"] = Image("covers", id, 230), ["large"] = Image("covers", id, 600) };
            album["tracks_count"] = trackIds.Count;
            album["duration"] = trackIds.Sum(t => (int)Find("tracks", t)["duration"]);
            album["streamable"] = true;
            album["previewable"] = true;
            album.Remove("tracks");
            if (tracksPage != null)
            {
                var tracks = trackIds.Select(t => Track(t)).ToList();
                tracks.ForEach(t => t.Remove("album"));
                album["tracks"] = Page("tracks", tracks, tracksPage)["tracks"];
            }
            return album;
        }

        private JObject Track(string id)
        {
            var track = (JObject)Find("tracks", id).DeepClone();
            var album = Find("albums", (string)track["album"]);
            track["performer"] = new JObject { ["id"] = track["performer"], ["name"] = Find("artists", (string)track["performer"])["name"] };
            track["maximum_bit_depth"] = album["maximum_bit_depth"];
            track["maximum_sampling_rate"] = album["maximum_sampling_rate"];
            track["hires"] = album["hires"] ?? false;
            track["streamable"] = track["streamable"] ?? true;
            track["previewable"] = true;
            track["album"] = Album((string)album["id"]);
            return track;
        }

        private JObject Artist(string id)
        {
            var artist = (JObject)Find("artists", id).DeepClone();
            artist["albums_count"] = data["albums"].Count(a => (string)a["artist"] == id);
            artist["image"] = new JObject { ["small"] = Image("artists", id, 100), ["medium"] = Image("artists", id, 300), ["large"] = Image("artists", id, 600) };
            return artist;
        }

        private JObject ArtistRef(string id)
        {
            var artist = Find("artists", id);
            return new JObject { ["id"] = artist["id"], ["name"] = artist["name"], ["slug"] = artist["slug"], ["picture"] = artist["picture"], ["albums_count"] = data["albums"].Count(a => (string)a["artist"] == id) };
        }

        private JObject Playlist(string id, NameValueCollection tracksPage = null)
        {
            var playlist = (JObject)Find("playlists", id).DeepClone();
            var trackIds = Ids(playlist["tracks"]).ToList();
            playlist["genres"] = new JArray(Ids(playlist["genres"]).Select(g => Find("genres", g).DeepClone()));
            playlist["tracks_count"] = trackIds.Count;
            playlist["duration"] = trackIds.Sum(t => (int)Find("tracks", t)["duration"]);
            playlist["is_public"] = true;
            playlist.Remove("tracks");
            if (tracksPage != null)
            {
                var tracks = trackIds.Select((t, i) => { var track = Track(t); track["playlist_track_id"] = $"{id}{i:D3}"; return track; });
                playlist["tracks"] = Page("tracks", tracks, tracksPage)["tracks"];
            }
            return playlist;
        }

        /// <summary>The page that offset and limit ask for (from 0, 50 items by default), with the total.</summary>
        private static JObject Page(string name, IEnumerable<JToken> items, NameValueCollection q)
        {
            var all = items.ToList();
            var offset = int.TryParse(q["offset"], out var o) ? o : 0;
            var limit = int.TryParse(q["limit"], out var l) ? l : 50;
            return new JObject { [name] = new JObject { ["offset"] = offset, ["limit"] = limit, ["total"] = all.Count, ["items"] = new JArray(all.Skip(offset).Take(limit)) } };
        }

        private JToken Find(string kind, string id)
        {
            return data[kind].First(e => (string)e["id"] == id);
        }

        private static IEnumerable<string> Ids(JToken list)
        {
            return list?.Select(id => (string)id) ?? new string[0];
        }

        private static void Edit(JArray list, string ids, bool add)
        {
            foreach (var id in (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                list.Where(e => (string)e == id).ToList().ForEach(e => e.Remove());
                if (add) list.Add(id);
            }
        }

        // The entries that playlist_track_ids names (the playlist's id and the entry's place, as Playlist gives them) taken out
        // and, with insert_before (a place counted from 1 in the playlist as it was), put back before that place.
        private static void Move(JArray tracks, string playlistId, string entryIds, int? insertBefore)
        {
            var places = entryIds.Split(',').Select(e => int.Parse(e.Substring(playlistId.Length))).ToHashSet();
            var moved = tracks.Where((_, i) => places.Contains(i)).ToList();
            var at = Enumerable.Range(0, (insertBefore ?? 1) - 1).Count(i => !places.Contains(i));
            moved.ForEach(t => t.Remove());
            if (insertBefore != null) for (var i = 0; i < moved.Count; i++) tracks.Insert(Math.Min(at + i, tracks.Count), moved[i]);
        }

        private static JObject With(JObject target, JObject fields)
        {
            target.Merge(fields);
            return target;
        }

        private static string Image(string kind, string id, int size)
        {
            return $"https://static.qobuz.example/{kind}/{id}_{size}.jpg";
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        private static void Error(HttpListenerResponse response, int status, string message)
        {
            Reply(response, status, new JObject { ["status"] = "error", ["code"] = status, ["message"] = message });
        }
    }
}
