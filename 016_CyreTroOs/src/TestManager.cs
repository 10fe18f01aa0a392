/*
 * Answers test HTTP requests with JSON replies. HandleRequest looks at the first path segment and
 * routes string, integer, null, delay and echo to their handlers, returning null when the segment
 * is absent or unmatched. There are two parallel overload sets: one takes an IHttpRequest with an
 * ILri and passes the rest of the path via Pop, while the other takes an IHttpEnvironment, passes
 * the rest via Skip(1) and sends through a new HttpRequest built from Environment(). Handlers send
 * on a pool thread and return that Task; a null return means nothing was sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class TestManager : IDisposable
    {
        // e.g. "/foo/string/bar" sends the JSON-encoded form of "bar" in response.
        public Task HandleRequestString(IHttpRequest aRequest, ILri aLri)
        {
            // Only the first remaining segment is sent, so remaining segments ['bar','baz'] reply
            // with the JSON string "bar"; with nothing left, null is returned and no reply is
            // started.
            if (aLri.Any())
            {
                return Task.Factory.StartNew(() => aRequest.Send(new JsonString(aLri.First())));
            }
            return null;
        }

        // e.g. "/foo/integer/123" sends the JSON-encoded form of 123 in response.
        public Task HandleRequestInteger(IHttpRequest aRequest, ILri aLri)
        {
            long value;
            // A segment that is not an integer or exceeds the Int64 range, such as '12a' or
            // '99999999999999999999', fails TryParse, so null is returned and nothing is sent.
            if (aLri.Any() && Int64.TryParse(aLri.First(), out value))
            {
                return Task.Factory.StartNew(() => aRequest.Send(new JsonInteger(value)));
            }

            return null;
        }

        // e.g. "/foo/null" sends the JSON-encoded form of 'null' in response.
        public Task HandleRequestNull(IHttpRequest aRequest)
        {
            return Task.Factory.StartNew(
                () => aRequest.Send(JsonValue.Null)
            );
        }

        public Task HandleRequestDelay(IHttpRequest aRequest)
        {
            // Task.Run unwraps the async lambda, so the returned task completes only after the
            // one-second delay and the null reply, without holding a pool thread during the wait.
            return Task.Run(async () => {
                await Task.Delay(TimeSpan.FromSeconds(1.0));
                aRequest.Send(JsonValue.Null);
            });
        }

        // e.g. "/foo/echo" - POST raw JSON body, and the JSON will be transmitted back in response.
        public Task HandleRequestEcho(IHttpRequest aRequest)
        {
            return Task.Factory.StartNew(
                () => {
                    // Any exception while reading, parsing or sending, including malformed JSON,
                    // is caught and answered with JSON null rather than faulting the task.
                    try
                    {
                        using (var sr = new StreamReader(aRequest.RequestBody))
                        {
                            var jsonValue = JsonParser.Parse(sr.ReadToEnd());
                            aRequest.Send(jsonValue);
                        }
                    }
                    catch
                    {
                        aRequest.Send(JsonValue.Null);
                    }
                }
            );
        }

        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            if (aLri.Any())
            {
                // Matching is exact and case-sensitive, so 'String' returns null; only string and
                // integer receive the rest of the path, since only they read another segment.
                switch (aLri.First())
                {
                    case "string":
                        return HandleRequestString(aRequest, aLri.Pop());
                    case "integer":
                        return HandleRequestInteger(aRequest, aLri.Pop());
                    case "null":
                        return HandleRequestNull(aRequest);
                    case "delay":
                        return HandleRequestDelay(aRequest);
                    case "echo":
                        return HandleRequestEcho(aRequest);
                }
            }
            return null;
        }

        public Task HandleRequestString(IHttpEnvironment aEnvironment, IEnumerable<string> aPath)
        {
            if (aPath.Any())
            {
                // Here the HttpRequest is built inside the task, whereas the null, delay and echo
                // overloads build it on the calling thread before delegating to the IHttpRequest
                // versions.
                return Task.Factory.StartNew(
                    () => new HttpRequest(aEnvironment.Environment())
                                .Send(new JsonString(aPath.First()))
                );
            }
            return null;
        }

        public Task HandleRequestInteger(IHttpEnvironment aEnvironment, IEnumerable<string> aPath)
        {
            long value;
            if (aPath.Any() && Int64.TryParse(aPath.First(), out value))
            {
                return Task.Factory.StartNew(
                    () => new HttpRequest(aEnvironment.Environment())
                                .Send(new JsonInteger(value))
                );
            }
            return null;
        }

        public Task HandleRequestNull(IHttpEnvironment aEnvironment)
        {
            return HandleRequestNull(new HttpRequest(aEnvironment.Environment()));
        }

        public Task HandleRequestDelay(IHttpEnvironment aEnvironment)
        {
            return HandleRequestDelay(new HttpRequest(aEnvironment.Environment()));
        }

        public Task HandleRequestEcho(IHttpEnvironment aEnvironment)
        {
            return HandleRequestEcho(new HttpRequest(aEnvironment.Environment()));
        }

        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            // Uses the same routing as the ILri overload; for example, path ['integer','42']
            // passes ['42'] via Skip(1) and replies with the JSON integer 42.
            if (aEnvironment.Path.Any())
            {
                switch (aEnvironment.Path.First())
                {
                    case "string":
                        return HandleRequestString(aEnvironment, aEnvironment.Path.Skip(1));
                    case "integer":
                        return HandleRequestInteger(aEnvironment, aEnvironment.Path.Skip(1));
                    case "null":
                        return HandleRequestNull(aEnvironment);
                    case "delay":
                        return HandleRequestDelay(aEnvironment);
                    case "echo":
                        return HandleRequestEcho(aEnvironment);
                }
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
