/*
 * Dispatches HTTP requests by their first path segment to handlers registered with Add, and sends
 * anything unmatched to the default function. Start gives HandleRequest to the support server; on
 * a match an HttpRequest is built from the environment, with an Lri holding the remaining segments
 * and the parsed query.
 */
using CyreTro.Http;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    public class MediaHttpServer : IHttpNode
    {
        private readonly ISupportHttpServer iHandler;
        private readonly Func<IHttpEnvironment, Task> iDefault;
        private readonly Dictionary<string, Func<IHttpRequest, ILri, Task>> iHandlers;

        public MediaHttpServer(ISupportHttpServer aHandler, Func<IHttpEnvironment, Task> aDefault)
        {
            iHandler = aHandler;
            iDefault = aDefault;
            iHandlers = new Dictionary<string, Func<IHttpRequest, ILri, Task>>();
        }

        public void Start()
        {
            iHandler.Start(HandleRequest);
        }

        /// <summary>
        /// Example: path ["me","ep1"] with "me" registered calls that handler with Lri path
        /// ["ep1"]; an empty path or unknown segment goes to iDefault. The handler is called while
        /// iHandlers is locked.
        /// </summary>
        private Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Any())
            {
                string seg = aEnvironment.Path.First();

                lock (iHandlers)
                {
                    Func<IHttpRequest, ILri, Task> handler;

                    if (iHandlers.TryGetValue(seg, out handler))
                    {
                        IHttpRequest request = new HttpRequest(aEnvironment.Environment());

                        IDictionary<string, string> parms = Lri.ParseQuery(request.Query);
                        ILri lri = new Lri(aEnvironment.Path.Skip(1), parms);

                        return handler(request, lri);
                    }
                }
            }

            return iDefault(aEnvironment);
        }

        public string GetUri(IEnumerable<string> aPath)
        {
            return iHandler.GetUri(aPath);
        }

        /// <summary>
        /// This overload is not supported and throws; Start registers the environment overload
        /// instead.
        /// </summary>
        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A duplicate segment throws from Dictionary.Add. The returned function builds URIs under
        /// the segment, so ["ep1"] becomes the support server's URI for ["me","ep1"].
        /// </summary>
        public Func<IEnumerable<string>, string> Add(string aSegment, Func<IHttpRequest, ILri, Task> aHandler)
        {
            lock (iHandlers)
            {
                iHandlers.Add(aSegment, aHandler);

                return path => iHandler.GetUri(path.Prepend(aSegment));
            }
        }

        public void Remove(string aSegment)
        {
            lock (iHandlers)
            {
                iHandlers.Remove(aSegment);
            }
        }
    }
}
