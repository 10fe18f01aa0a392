/*
 * Tests the app's JSON parser and OWIN request helper. One test parses text and writes it back
 * unchanged; the other answers a request by writing JSON into the response headers and body held
 * in the OWIN environment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App
{
    public class JsonHttpTests
    {
        [Fact]
        public void ParsedJsonReadsBackAndWritesTheSameText()
        {
            // The callback value holds escaped quotes, and the object mixes string, integer,
            // float, boolean and null, so the round trip covers each kind along with key order.
            const string text = "{\"callback\":\"http://x/\\\"q\\\"\",\"products\":[{\"sn\":\"123\",\"n\":7,\"f\":1.5,\"ok\":true}],\"none\":null}";

            var value = (JsonObject)JsonParser.Parse(text);

            Assert.Equal("http://x/\"q\"", ((JsonString)value["callback"]).Value);
            Assert.Equal(7, ((JsonInteger)((JsonObject)((JsonArray)value["products"]).Single())["n"]).Value);
            // A missing key reads as null rather than throwing.
            Assert.Null(value["missing"]);
            Assert.Equal(text, value.Serialise());
        }

        [Fact]
        public void RequestSendsJsonThroughTheOwinEnvironment()
        {
            var body = new MemoryStream();
            var headers = new Dictionary<string, string[]>();
            // The dictionary is the OWIN environment: Send writes into the header dictionary and
            // the stream stored under the response keys.
            var request = new HttpRequest(new Dictionary<string, object>
            {
                ["owin.RequestPath"] = "/me/browse",
                ["owin.RequestQueryString"] = "session=a%20b&id=",
                ["owin.RequestMethod"] = "GET",
                ["owin.ResponseHeaders"] = headers,
                ["owin.ResponseBody"] = body,
            });
            // Skipping the first segment of "/me/browse" leaves "browse", and the query
            // "session=a%20b&id=" gives session "a b" and an empty id.
            var lri = new Lri(request.Path.Skip(1), Lri.ParseQuery(request.Query));

            var reply = new JsonObject();
            reply.Add("Session", lri["session"]);
            reply.Add("Total", 3L);
            request.Send(reply);

            Assert.Equal(new[] { "browse" }, lri);
            Assert.Equal("", lri.Query["id"]);
            // Pop gives an Lri whose query has no "tag", which reads as null.
            Assert.Null(lri.Pop().Query["tag"]);
            Assert.Equal(200, request.StatusCode);
            Assert.StartsWith("application/json", headers["Content-Type"][0]);
            Assert.Equal("{\"Session\":\"a b\",\"Total\":3}", Encoding.UTF8.GetString(body.ToArray()));
        }
    }
}
