// Stand-in of the vendor's cloud playlist API (paths under /playlists/ on api.vendor.example and beta-api.vendor.example):
// list, create (POST ?name= with the items as JSON), read, rename (PATCH ?name=) and delete playlists; read a window of
// a playlist's items (?startIndex=&count=&format=), add (POST, ?afterIndex=), move (PUT ?indexes=&afterIndex=) and
// remove (DELETE ?indexes=) items. It keeps the playlists it is sent. Every change gives a playlist a new version, sent
// as its ETag; a request naming an older version is refused with 412. Requests need a bearer token. Starts from
// data/cloud-playlists.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class CloudPlaylistServer : StandInServer
    {
        private class Playlist
        {
            public Guid Id, Version = Guid.NewGuid();
            public string Name;
            public DateTime Created, Modified;
            public List<JObject> Items;
        }

        private readonly Dictionary<Guid, Playlist> playlists;

        public CloudPlaylistServer() : base("api.vendor.example", "beta-api.vendor.example")
        {
            playlists = JObject.Parse(File.ReadAllText(DataFile("cloud-playlists.json")))["playlists"]
                .Select(p => new Playlist
                {
                    Id = (Guid)p["id"], Name = (string)p["name"], Created = (DateTime)p["created"], Modified = (DateTime)p["created"],
                    Items = p["items"].Cast<JObject>().ToList()
                })
                .ToDictionary(p => p.Id);
        }

        // Only the playlist paths: the same hosts serve the account services of another stand-in.
        public override bool Serves(Uri uri) => base.Serves(uri) && uri.AbsolutePath.StartsWith("/playlists/");

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ") || auth.Trim().Length <= "Bearer".Length)
            {
                Reply(response, 401, Error("a bearer token is required"));
                return Task.CompletedTask;
            }
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var items = path.Length > 2 && path[path.Length - 1] == "items";
            var segments = items ? path.Length - 1 : path.Length;
            var method = request.HttpMethod;
            lock (playlists)
            {
                if (path[0] != "playlists" || segments > 3)
                {
                    Reply(response, 404, Error("no such resource"));
                    return Task.CompletedTask;
                }
                if (segments == 1)
                {
                    if (method == "GET")
                        Reply(response, 200, new JArray(playlists.Values.OrderByDescending(p => p.Modified).Select(Summary)));
                    else if (method == "POST")
                        Create(request, response);
                    else
                        Reply(response, 405, null);
                    return Task.CompletedTask;
                }
                Playlist playlist;
                if (!Guid.TryParse(path[1], out var id) || !playlists.TryGetValue(id, out playlist))
                {
                    Reply(response, 404, Error("no such playlist"));
                    return Task.CompletedTask;
                }
                if (segments == 3 && (!Guid.TryParse(path[2], out var version) || version != playlist.Version))
                {
                    Send(response, 412, playlist, Error("the playlist has changed"));
                    return Task.CompletedTask;
                }
                switch (method + (items ? " items" : ""))
                {
                    case "GET":
                        Send(response, 200, playlist, Summary(playlist));
                        break;
                    case "PATCH" when segments == 2:
                        if (string.IsNullOrWhiteSpace(request.QueryString["name"]))
                            Reply(response, 400, Error("name is required"));
                        else
                            Change(response, playlist, () => playlist.Name = request.QueryString["name"]);
                        break;
                    case "DELETE" when segments == 3:
                        playlists.Remove(playlist.Id);
                        Reply(response, 204, null);
                        break;
                    case "GET items":
                        Window(request, response, playlist);
                        break;
                    case "POST items" when segments == 3:
                        Add(request, response, playlist);
                        break;
                    case "PUT items" when segments == 3:
                        Move(request, response, playlist);
                        break;
                    case "DELETE items" when segments == 3:
                        var indexes = Indexes(request, playlist);
                        if (indexes == null)
                            Reply(response, 400, Error("indexes out of range"));
                        else
                            Change(response, playlist, () => playlist.Items = playlist.Items.Where((_, i) => !indexes.Contains(i)).ToList());
                        break;
                    default:
                        Reply(response, 405, null);
                        break;
                }
            }
            return Task.CompletedTask;
        }

        private void Create(HttpListenerRequest request, HttpListenerResponse response)
        {
            var name = request.QueryString["name"];
            var items = ReadJson(request) as JArray;
            if (string.IsNullOrWhiteSpace(name) || items == null)
            {
                Reply(response, 400, Error(items == null ? "a JSON array of items is required" : "name is required"));
                return;
            }
            var now = DateTime.UtcNow;
            var playlist = new Playlist { Id = Guid.NewGuid(), Name = name, Created = now, Modified = now, Items = items.Cast<JObject>().ToList() };
            playlists.Add(playlist.Id, playlist);
            Send(response, 201, playlist, Summary(playlist));
        }

        private void Add(HttpListenerRequest request, HttpListenerResponse response, Playlist playlist)
        {
            var items = ReadJson(request) as JArray;
            var after = request.QueryString["afterIndex"];
            var at = after == null ? playlist.Items.Count : int.TryParse(after, out var a) && a >= -1 && a < playlist.Items.Count ? a + 1 : -1;
            if (items == null || at < 0)
                Reply(response, 400, Error(items == null ? "a JSON array of items is required" : "afterIndex out of range"));
            else
                Change(response, playlist, () => playlist.Items.InsertRange(at, items.Cast<JObject>()));
        }

        // The items at the given indexes go, in playlist order, after the item that was at afterIndex (-1: to the start).
        private void Move(HttpListenerRequest request, HttpListenerResponse response, Playlist playlist)
        {
            var indexes = Indexes(request, playlist);
            if (indexes == null || !int.TryParse(request.QueryString["afterIndex"], out var after) || after < -1 || after >= playlist.Items.Count)
            {
                Reply(response, 400, Error("indexes or afterIndex out of range"));
                return;
            }
            Change(response, playlist, () =>
            {
                var moved = playlist.Items.Where((_, i) => indexes.Contains(i)).ToList();
                var rest = playlist.Items.Select((item, i) => (item, i)).Where(x => !indexes.Contains(x.i)).ToList();
                var at = rest.Count(x => x.i <= after);
                playlist.Items = rest.Select(x => x.item).ToList();
                playlist.Items.InsertRange(at, moved);
            });
        }

        // A page of the items; format "ids" gives only their ids, "compact" ids, titles and artwork, any other all.
        private void Window(HttpListenerRequest request, HttpListenerResponse response, Playlist playlist)
        {
            var q = request.QueryString;
            var start = int.TryParse(q["startIndex"], out var s) ? Math.Max(0, s) : 0;
            var count = int.TryParse(q["count"], out var c) ? Math.Max(0, c) : Math.Max(0, playlist.Items.Count - start);
            var fields = q["format"] == "ids" ? new[] { "id" } : q["format"] == "compact" ? new[] { "id", "title", "artwork" } : null;
            var page = playlist.Items.Skip(start).Take(count).Select((item, i) => new JObject
            {
                ["playableItem"] = fields == null ? item : new JObject(item.Properties().Where(p => fields.Contains(p.Name, StringComparer.OrdinalIgnoreCase))),
                ["groupId"] = null,
                ["index"] = start + i
            });
            Send(response, 200, playlist, new JObject
            {
                ["id"] = playlist.Id, ["version"] = playlist.Version, ["index"] = start, ["count"] = count,
                ["totalItems"] = playlist.Items.Count, ["totalItemGroups"] = 0, ["totalSingletonItems"] = playlist.Items.Count,
                ["items"] = new JArray(page), ["links"] = Links(playlist)
            });
        }

        private static HashSet<int> Indexes(HttpListenerRequest request, Playlist playlist)
        {
            var values = request.QueryString.GetValues("indexes") ?? new string[0];
            var indexes = new HashSet<int>();
            foreach (var value in values)
            {
                if (!int.TryParse(value, out var index) || index < 0 || index >= playlist.Items.Count)
                    return null;
                indexes.Add(index);
            }
            return indexes;
        }

        private static void Change(HttpListenerResponse response, Playlist playlist, Action change)
        {
            change();
            playlist.Version = Guid.NewGuid();
            playlist.Modified = DateTime.UtcNow;
            Send(response, 200, playlist, Summary(playlist));
        }

        private static void Send(HttpListenerResponse response, int status, Playlist playlist, JToken body)
        {
            response.AddHeader("ETag", $"\"{playlist.Version}\"");
            Reply(response, status, body);
        }

        private static JObject Summary(Playlist p)
        {
            return new JObject
            {
                ["id"] = p.Id, ["version"] = p.Version, ["created"] = p.Created, ["modified"] = p.Modified, ["name"] = p.Name,
                ["artworkThumbnails"] = new JArray(p.Items.Select(i => (string)Field(i, "artwork")).Where(a => a != null).Distinct().Take(4)),
                ["totalItems"] = p.Items.Count, ["totalDuration"] = p.Items.Sum(i => (int?)Field(i, "duration") ?? 0), ["links"] = Links(p)
            };
        }

        private static JArray Links(Playlist p)
        {
            return new JArray(
                new JObject { ["rel"] = "self", ["href"] = $"/playlists/{p.Id}/" },
                new JObject { ["rel"] = "items", ["href"] = $"/playlists/{p.Id}/{p.Version}/items/" });
        }

        // The client sends its items' fields in its own casing.
        private static JToken Field(JObject item, string name) => item.GetValue(name, StringComparison.OrdinalIgnoreCase);

        private static JObject Error(string message) => new JObject { ["error"] = message };
    }
}
