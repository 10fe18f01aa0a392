/*
 * Hosts a request handler behind a server built by ServerFactory, and rebuilds that server
 * whenever the port or listen address changes after Start. Every rebuild and the final disposal
 * are chained as continuations on one task, iRestartServer, so they run one after another and
 * never overlap. Setters change fields under iLock and then either queue a rebuild or, if one is
 * already running, set a flag that makes the running rebuild loop once more with the newest
 * values. Each rebuild hands the factory a fresh property dictionary. It then reads back the
 * suspend, resume and diagnostics hooks and the port the factory leaves in that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using CyreTro.Http.Owin;
using CyreTro.Tcp;

namespace CyreTro.Http
{
    /// <summary>
    /// Provides an CyreTro targeted LanvaRia
    /// </summary>
    public class HttpFramework : IHttpFramework, IDisposable
    {
        /// <summary>
        /// Passed unchanged to ServerFactory.Create on every rebuild.
        /// </summary>
        private readonly Func<IDictionary<string, object>, Task> iRequestHandler;
        /// <summary>
        /// Passed to the server factory on every restart as "cyretro.MaxConnections".
        /// </summary>
        private uint iMaxConnections;
        /// <summary>
        /// Zero means no port is known yet; Port and GetUri then block until a rebuild has read a
        /// port back from the factory's address entry.
        /// </summary>
        private uint iPort;
        /// <summary>
        /// Null means the framework should not listen; IPAddress.Any means all interfaces.
        /// </summary>
        private IPAddress iAddress;
        /// <summary>
        /// Host part of the URI built by GetUri, kept in step with iAddress through GetHost.
        /// </summary>
        private string iHost;
        /// <summary>
        /// Set once by Start; before that, address and port changes are only stored and no rebuild
        /// is queued.
        /// </summary>
        private bool iStarted;
        /// <summary>
        /// True from the moment a rebuild is queued until RestartServer finishes its last pass;
        /// while true, setters set iRestartAgain instead of queueing another continuation.
        /// </summary>
        private bool iRestarting;
        /// <summary>
        /// Asks the running RestartServer loop to build the server once more; several changes
        /// during one rebuild collapse into a single extra pass.
        /// </summary>
        private bool iRestartAgain;

        private readonly object iLock;
        /// <summary>
        /// Tail of the chain of rebuild and dispose steps; each new step is appended with
        /// ContinueWith, so the steps run strictly in order.
        /// </summary>
        private Task iRestartServer;
        private IDisposable iServer;
        /// <summary>
        /// Hooks taken from the factory's property dictionary; they are no-ops when the factory
        /// supplies none.
        /// </summary>
        private Action iSuspendAction;
        private Action iResumeAction;
        /// <summary>
        /// Null when the current server supplies no diagnostics function; GetTcpDiagnostics then
        /// returns an empty sequence.
        /// </summary>
        private Func<IEnumerable<ITcpSessionDiagnostics>> iTcpDiagnosticsFunction;
        /// <summary>
        /// The dictionary most recently passed to the factory; Resume reads the port back from it.
        /// </summary>
        private IDictionary<string, object> iProperties;

        /// <summary>
        /// HttpFramework constructor
        /// </summary>
        /// <param name="aRequestHandler">Request handler</param>
        /// <param name="aMaxConnections">Maximum allowed simultaneous tcp connections</param>
        /// <param name="aPort">Tcp port on which to listen</param>
        /// <param name="aAddress">Network interface address on which to listen</param>
        public HttpFramework(
            Func<IDictionary<string, object>, Task> aRequestHandler,
            uint aMaxConnections,
            uint aPort,
            string aAddress) : this(aRequestHandler, aMaxConnections, aPort, IPAddress.Parse(aAddress))
        {
        }

        private HttpFramework(
            Func<IDictionary<string, object>, Task> aRequestHandler,
            uint aMaxConnections,
            uint aPort,
            IPAddress aAddress)
        {
            iRequestHandler = aRequestHandler;
            iMaxConnections = aMaxConnections;
            iAddress = aAddress;
            iPort = aPort;
            iSuspendAction = () => { };
            iResumeAction = () => { };
            iHost = GetHost(iAddress);
            iStarted = false;
            iRestarting = false;
            iRestartAgain = false;

            iLock = new object();
            // An already started empty task gives the first ContinueWith something to chain onto.
            iRestartServer = Task.Factory.StartNew(() => { });

            // With no port given, one rebuild runs synchronously so iPort is filled from the port
            // entry the factory leaves in the address dictionary; that server is then disposed,
            // and listening only begins at Start. For example, if the factory writes "50123"
            // there, Port returns 50123 before Start is ever called.
            if (iPort == 0)
            {
                iRestartServer = iRestartServer.ContinueWith(RestartServer);
                iRestartServer.Wait();
                iServer.Dispose();
                iServer = null;
            }
        }

        /// <summary>
        /// HttpFramework constructor
        /// </summary>
        /// <param name="aRequestHandler">Request handler</param>
        /// <param name="aMaxConnections">Maximum allowed simultaneous tcp connections</param>
        /// <param name="aPort">Tcp port on which to listen</param>
        public HttpFramework(
            Func<IDictionary<string, object>, Task> aRequestHandler,
            uint aMaxConnections,
            uint aPort) : this(aRequestHandler, aMaxConnections, aPort, IPAddress.Any)
        {
        }

        /// <summary>
        /// HttpFramework constructor
        /// </summary>
        /// <param name="aRequestHandler">Request handler</param>
        /// <param name="aMaxConnections">Maximum allowed simultaneous tcp connections</param>
        public HttpFramework(
            Func<IDictionary<string, object>, Task> aRequestHandler,
            uint aMaxConnections) : this(aRequestHandler, aMaxConnections, 0, IPAddress.Any)
        {
        }

        /// <summary>
        /// Null or empty maps to IPAddress.Any; a non-empty string that IPAddress.TryParse rejects
        /// leaves a as null, which RestartServer treats as "don't listen".
        /// </summary>
        private static IPAddress GetIpAddress(string aValue)
        {
            var a = IPAddress.Any;
            if (!string.IsNullOrEmpty(aValue)) IPAddress.TryParse(aValue, out a);
            return a;
        }

        private static string GetHost(IPAddress aAddress)
        {
            return aAddress == null ? null : (aAddress == IPAddress.Any ? "localhost" : aAddress.ToString());
        }

        private void RestartServer(Task aTask)
        {
            // Loops while setters ask for another pass during the build; each pass disposes the
            // previous server before creating the next one.
            for (;;)
            {
                if (iServer != null) iServer.Dispose();

                // A fresh dictionary per pass, so hooks a previous server left behind are not
                // picked up again.
                iProperties = new Dictionary<string, object>();
                var addresses = new List<IDictionary<string, object>>();
                var properties = new Dictionary<string, object>();
                lock (iLock)
                {
                    // A null address means "don't listen": the server stays null and the restart
                    // ends here.
                    if (iAddress == null)
                    {
                        iServer = null;
                        iRestartAgain = false;
                        iRestarting = false;
                        break;
                    }
                    // An empty host makes the server listen on every interface; any other
                    // address is sent as the host so only that interface is bound.
                    properties.Add("host", iAddress.Equals(IPAddress.Any) ? "" : iAddress.ToString());
                    properties.Add("scheme", "http");
                    properties.Add("port", iPort.ToString());
                    properties.Add("path", "");
                }
                addresses.Add(properties);
                iProperties.Add("host.Addresses", addresses);
                iProperties.Add("cyretro.MaxConnections", iMaxConnections);
                // Created outside iLock, so setters are not held up while the server starts; any
                // change they make meanwhile sets iRestartAgain.
                iServer = ServerFactory.Create(iRequestHandler, iProperties);

                lock (iLock)
                {
                    // The factory may add these keys to the dictionary it was given; missing hooks
                    // fall back to no-ops, so Suspend and Resume still have an action to call.
                    if (iProperties.ContainsKey("cyretro.SuspendAction"))
                    {
                        iSuspendAction = iProperties["cyretro.SuspendAction"] as Action;
                    }
                    else
                    {
                        iSuspendAction = () => { };
                    }

                    if (iProperties.ContainsKey("cyretro.ResumeAction"))
                    {
                        iResumeAction = iProperties["cyretro.ResumeAction"] as Action;
                    }
                    else
                    {
                        iResumeAction = () => { };
                    }

                    if (iProperties.ContainsKey("cyretro.TcpDiagnosticsFunction"))
                    {
                        iTcpDiagnosticsFunction = iProperties["cyretro.TcpDiagnosticsFunction"] as Func<IEnumerable<ITcpSessionDiagnostics>>;
                    }
                    else
                    {
                        iTcpDiagnosticsFunction = null;
                    }

                    // When the port was zero, the value now in the address entry's port key
                    // becomes iPort; if the factory left "0" there, iPort stays zero.
                    if (iPort == 0) iPort = uint.Parse(properties["port"] as string);
                    // A change that arrived during this pass has set iRestartAgain; clearing it
                    // and looping rebuilds with those values. Otherwise iRestarting drops and this
                    // chain step ends.
                    if (iRestartAgain)
                    {
                        iRestartAgain = false;
                    }
                    else
                    {
                        iRestarting = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of data about the LanvaRia connections
        /// </summary>
        /// <returns>List of diagnostic items</returns>
        public IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics()
        {
            Func<IEnumerable<ITcpSessionDiagnostics>> function;
            lock (iLock)
            {
                function = iTcpDiagnosticsFunction;
            }
            // The function is called outside iLock, so a slow diagnostics call does not block the
            // setters.
            if (function != null) return function();
            return Enumerable.Empty<ITcpSessionDiagnostics>();
        }

        /// <summary>
        /// Suspend LanvaRia
        /// </summary>
        public void Suspend()
        {
            bool started;
            Action action;
            lock (iLock)
            {
                started = iStarted;
                action = iSuspendAction;
            }
            // Before Start there is nothing to suspend, so the call does nothing.
            if (started) action();
        }

        /// <summary>
        /// Resume LanvaRia
        /// </summary>
        public void Resume()
        {
            bool started;
            Action action;
            lock (iLock)
            {
                started = iStarted;
                action = iResumeAction;
            }
            if (started)
            {
                action();
                // The port is read back from the address entry after the resume hook runs, so if
                // that hook changed the entry, Port and GetUri follow it.
                uint port = uint.Parse((iProperties["host.Addresses"] as List<IDictionary<string, object>>)[0]["port"] as string);
                lock (iLock)
                {
                    iPort = port;
                }
            }
        }

        /// <summary>
        /// Start the LanvaRia
        /// </summary>
        public void Start()
        {
            lock (iLock)
            {
                // A second Start is ignored, so only one rebuild is queued.
                if (iStarted) return;
                iRestarting = true;
                iRestartServer = iRestartServer.ContinueWith(RestartServer);
                iStarted = true;
            }
        }

        /// <summary>
        /// Port to listen on
        /// </summary>
        public uint Port
        {
            get
            {
                lock (iLock)
                {
                    // A zero port means the port is not known yet, so the getter waits for the
                    // pending rebuild to fill it in.
                    if (iPort == 0) iRestartServer.Wait();
                    return iPort;
                }
            }
            set
            {
                lock (iLock)
                {
                    // Zero and the current value are ignored and never cause a rebuild.
                    if ((value == 0) || (iPort == value)) return;
                    iPort = value;
                    if (!iStarted) return;
                    // A running rebuild reads iPort under iLock on its next pass, so flagging it
                    // is enough; queueing a second continuation would build twice.
                    if (iRestarting)
                    {
                        iRestartAgain = true;
                        return;
                    }
                    iRestarting = true;
                    iRestartServer = iRestartServer.ContinueWith(RestartServer);
                }
            }
        }

        /// <summary>
        /// Connection limit for the servers started from now on
        /// </summary>
        public uint MaxHttpConnections
        {
            set
            {
                lock (iLock)
                {
                    iMaxConnections = value;
                }
            }
        }

        /// <summary>
        /// Address of network interface to listen on
        /// </summary>
        public string Address
        {
            get
            {
                lock (iLock)
                {
                    // Both "not listening" (null) and "all interfaces" (Any) read back as null.
                    return ((iAddress == null) || (iAddress == IPAddress.Any)) ? null : iAddress.ToString();
                }
            }
            set
            {
                lock (iLock)
                {
                    var a = GetIpAddress(value);
                    // This is a reference comparison. Only null and the shared IPAddress.Any
                    // instance (from null or empty input) can match the stored value, so any
                    // parsed address counts as a change and triggers a rebuild.
                    if (iAddress == a) return;
                    iAddress = a;
                    iHost = GetHost(a);
                    if (!iStarted) return;
                    // Same coalescing as the Port setter: a running rebuild picks up the new
                    // address on its extra pass.
                    if (iRestarting)
                    {
                        iRestartAgain = true;
                        return;
                    }
                    iRestarting = true;
                    iRestartServer = iRestartServer.ContinueWith(RestartServer);
                }
            }
        }

        /// <summary>
        /// Get the URI of the server
        /// </summary>
        /// <param name="aPath">Path segments</param>
        /// <returns>URI</returns>
        public string GetUri(IEnumerable<string> aPath)
        {
            lock (iLock)
            {
                // No URI while the framework is not listening.
                if (iAddress == null) return null;
                if (iPort == 0) iRestartServer.Wait();
                return string.Format("http://{0}:{1}/{2}", iHost, iPort, string.Join("/", aPath));
            }
        }

        /// <summary>
        /// Dispose the server
        /// </summary>
        public void Dispose()
        {
            // Disposal is queued behind any pending restart, so a server it creates is released
            // too.
            Task dispose;
            lock (iLock)
            {
                dispose = iRestartServer.ContinueWith(aTask =>
                {
                    lock (iLock)
                    {
                        // Null here when the address was null or an earlier Dispose already ran,
                        // so a second Dispose finds nothing to release.
                        if (iServer != null)
                        {
                            iServer.Dispose();
                            iServer = null;
                        }
                    }
                });
                iRestartServer = dispose;
            }
            // The wait happens outside iLock because the continuation takes iLock itself.
            dispose.Wait();
        }
    }
}
