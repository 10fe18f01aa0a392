using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Http;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's HTTP server: Start hands it the request handler; GetUri makes a URI for a path on it.
    /// </summary>
    public interface ISupportHttpServer
    {
        void Start(Func<IHttpEnvironment, Task> aHandler);
        string GetUri(IEnumerable<string> aPath);
    }
}
