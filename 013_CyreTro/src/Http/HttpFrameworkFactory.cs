/*
 * Creates HttpFramework objects from an async handler that takes a string-keyed dictionary, plus a
 * connection limit; the second overload also passes a port.
 */
using CyreTro.Tcp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    public class HttpFrameworkFactory : IHttpFrameworkFactory
    {
        /// <summary>
        /// Passes no port, so the port is left to the HttpFramework constructor that takes only a
        /// handler and a limit.
        /// </summary>
        public IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections)
        {
            return new HttpFramework(aRequestHandler, aMaxConnections);
        }

        public IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections, uint aPort)
        {
            return new HttpFramework(aRequestHandler, aMaxConnections, aPort);
        }
    }
}
