// Stand-in of the CalmRadio web services, answered from data/calmradio.json: the API (api.calmradio.com:
// get_token, categories.json, channels.json) and the player's favourites (calmradio.com/player/: favourites,
// favourites/add, favourites/remove). Favourites change only with the account's user name and session token.
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class CalmRadioServer : StandInServer
    {
        private readonly JObject data;

        public CalmRadioServer() : base("api.calmradio.com", "calmradio.com")
        {
            data = JObject.Parse(File.ReadAllText(DataFile("calmradio.json")));
        }

        protected override Task Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var q = request.QueryString;
            lock (data)
            {
                var path = request.Url.AbsolutePath.ToLowerInvariant();
                var account = path.StartsWith("/player/")
                    ? data["accounts"].FirstOrDefault(a => (string)a["username"] == q["user"] && (string)a["token"] == q["token"])
                    : data["accounts"].FirstOrDefault(a => (string)a["username"] == q["username"] && (string)a["password"] == q["password"]);
                var favourites = (JArray)account?["favourites"];
                switch (request.HttpMethod + " " + path)
                {
                    case "GET /get_token":
                        Reply(response, account == null ? 401 : 200, account == null ? new JObject { ["error"] = "Invalid username or password" } : new JObject { ["token"] = account["token"], ["membership"] = account["membership"] });
                        break;
                    case "GET /categories.json":
                        Reply(response, 200, new JArray(data["categories"].Select(c => new JObject { ["id"] = c["id"], ["name"] = c["name"], ["image"] = c["image"] })));
                        break;
                    case "GET /channels.json":
                        Reply(response, 200, new JArray(data["categories"].Select(c => new JObject { ["category"] = c["id"], ["channels"] = new JArray(c["channels"].Select(id => Channel((string)id))) })));
                        break;
                    case var _ when path.StartsWith("/player/") && account == null:
                        Reply(response, 401, new JObject { ["error"] = "Invalid session" });
                        break;
                    case "GET /player/favourites":
                        Reply(response, 200, favourites);
                        break;
                    case "POST /player/favourites/add":
                    case "POST /player/favourites/remove":
                        if (data["channels"][q["channel"] ?? ""] == null)
                        {
                            Reply(response, 404, new JObject { ["error"] = "No such channel" });
                            break;
                        }
                        favourites.Where(f => (string)f == q["channel"]).ToList().ForEach(f => f.Remove());
                        if (path.EndsWith("/add"))
                            favourites.Add(q["channel"]);
                        Reply(response, 200, favourites);
                        break;
                    default:
                        Reply(response, 404, new JObject { ["error"] = "Not found" });
                        break;
                }
            }
            return Task.CompletedTask;
        }

        private JObject Channel(string id)
        {
            var channel = (JObject)data["channels"][id].DeepClone();
            channel["id"] = id;
            return channel;
        }
    }
}
