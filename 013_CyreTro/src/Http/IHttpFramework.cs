/*
 * Declares the HTTP framework contracts: a request environment, a response handler, the framework
 * with its factory, and a watchdog with its factory. The framework factory takes the request
 * handler as a function from a string-keyed object dictionary to a Task, together with a
 * connection limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyreTro.Tcp;

namespace CyreTro.Http
{
    public interface IHttpEnvironment
    {
        IEnumerable<string> Path { get; }
        /// <summary>
        /// Reads or writes an environment entry by string key.
        /// </summary>
        object this[string aKey] { get; set; }
    }

    public interface IHttpTxHandler
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string Protocol { get; set; }
        IDictionary<string, string[]> Headers { get; }
        Stream Stream { get; }
        void Join(Action aCallback);
    }

    public interface IHttpFramework : IDisposable
    {
        uint Port { get; set; }
        string Address { get; set; }
        /// <summary>
        /// Write-only, so the connection limit can be set but not read back.
        /// </summary>
        uint MaxHttpConnections { set; }
        void Start();
        string GetUri(IEnumerable<string> aPath);
        IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics();
    }

    public interface IHttpFrameworkFactory
    {
        IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections);
    }

    public interface IHttpWatchdog : IDisposable
    {
        void Attach(Action aFailAction);
        void Start();
        void Stop();
    }

    public interface IHttpWatchdogFactory
    {
        /// <summary>
        /// Takes a function that turns path segments into a URI string, the action to run on
        /// failure, a period and the path to watch.
        /// </summary>
        IHttpWatchdog Create(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath);
    }
}
