/*
 * Hosts an OWIN application on one or more HttpServer instances built from a property dictionary.
 * The constructor reads an optional connection limit and a required list of address dictionaries,
 * then resolves each host to its IPv4 addresses. It creates a server per address and writes the
 * bound port back into that address's properties. It also publishes suspend, resume and TCP
 * diagnostics delegates into the same dictionary. Process turns each request into an
 * OwinEnvironment for the application, and the completion callback runs after the application's
 * task finishes or at once when no task is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Http.Owin
{
    using Properties = IDictionary<string, object>;

    class OwinServer : IHttpSessionHandler, IDisposable
    {
        /// <summary>
        /// Used when cyretro.MaxConnections is absent.
        /// </summary>
        const uint kDefaultMaxConnections = 100;
        
        private readonly Func<Properties, Task> iApp;
        private readonly Properties iProperties;
        /// <summary>
        /// Every server created, in creation order. Suspend, resume, diagnostics and Dispose all
        /// walk this list.
        /// </summary>
        private readonly List<HttpServer> iServers;
        
        public OwinServer(Func<Properties, Task> aApp, Properties aProperties)
        {
            iApp = aApp;
            iProperties = aProperties;
            iServers = new List<HttpServer>();

            {
                // Create server(s).

                uint maxConnections = kDefaultMaxConnections;
                object val;
                {
                    // Optional MaxConnections property.

                    if (iProperties.TryGetValue("cyretro.MaxConnections", out val))
                    {
                        // A uint is used unchanged. An int must be positive, so 5 gives 5 while 0
                        // or -3 throws, and any other type throws.
                        if (val is uint)
                        {
                            maxConnections = (uint)val;
                        }
                        else if (val is int)
                        {
                            var num = (int)val;
                            if (num <= 0)
                            {
                                throw new ApplicationException("openhomw.MaxConnections property is out of range");
                            }
                            maxConnections = (uint)num;
                        }
                        else
                        {
                            throw new ApplicationException("cyretro.MaxConnections property invalid");
                        }
                    }
                }

                if (!iProperties.TryGetValue("host.Addresses", out val))
                {
                    throw new ApplicationException("host.Addresses property not set");
                }

                // Must be a list of per-address dictionaries. A List<Dictionary<string, object>>
                // fails this cast because IList<T> is invariant, and that leads to the throw
                // below.
                var addresses = val as IList<Properties>;

                if (addresses == null)
                {
                    throw new ApplicationException("host.Addresses property invalid");
                }

                // Maps each address dictionary to the servers made for it, so the resume action
                // can refresh that address's port.
                var serverLookup = new Dictionary<Properties, IList<HttpServer>>();

                foreach (var addressProperties in addresses)
                {
                    if (!addressProperties.TryGetValue("host", out val))
                    {
                        throw new ApplicationException("host property not set");
                    }

                    var host = val as string;

                    if (host == null)
                    {
                        throw new ApplicationException("host property invalid");
                    }

                    if (!addressProperties.TryGetValue("port", out val))
                    {
                        throw new ApplicationException("port property not set");
                    }

                    int port;
                    // The port must be a string. A boxed int fails the as-cast and gives null,
                    // which TryParse rejects.
                    if (!int.TryParse(val as string, out port))
                    {
                        throw new ApplicationException("port property invalid");
                    }
                    if (port < 0 || port > 65535)
                    {
                        throw new ApplicationException("port property invalid");
                    }

                    var portServers = new List<HttpServer>();
                    serverLookup[addressProperties] = portServers;

                    // An empty host binds all IPv4 interfaces with a single server.
                    if (host.Length == 0)
                    {
                        // Bind to any V4 address.

                        var server = new HttpServer(IPAddress.Any, (uint)port, maxConnections, this);

                        portServers.Add(server);

                        iServers.Add(server);

                        // The port the server reports replaces the requested one, so a request for
                        // "0" is published as whatever port the server says it holds.
                        addressProperties["port"] = (port = (int)server.Port).ToString();
                    }
                    else
                    {
                        // Only IPv4 results are used. A host that resolves only to IPv6 addresses
                        // creates no server and leaves an empty list in serverLookup. A failed
                        // lookup throws out of the constructor.
                        var ipAddresses = Dns.GetHostAddresses(host);
                        var ipV4Addresses = GetIpV4Addresses(ipAddresses);

                        if (ipV4Addresses.Any())
                        {
                            // Bind first V4 address.

                            var server = new HttpServer(ipV4Addresses.First(), (uint)port, maxConnections, this);
                                                        
                            portServers.Add(server);

                            iServers.Add(server);

                            addressProperties["port"] = (port = (int)server.Port).ToString();

                            portServers.Add(server);

                            // Bind any further V4 address.
                            
                            foreach (var ipAddress in ipV4Addresses.Skip(1))
                            {
                                server = new HttpServer(ipAddress, (uint)port, maxConnections, this);

                                // Note that 'port' variable is _not_ set to server.Port.
                                // All subsequent servers are explicitly bound to the
                                // explicit port that the first was assigned.

                                iServers.Add(server);

                                portServers.Add(server);
                            }
                        }
                    }
                }

                // Callback to suspend/resume servers.

                iProperties["cyretro.SuspendAction"] = new Action(() =>
                {
                    // Calls Suspend on every server. Callers reach this through the
                    // cyretro.SuspendAction property.
                    foreach (var server in iServers)
                    {
                        server.Suspend();
                    }
                });

                iProperties["cyretro.ResumeAction"] = new Action(() =>
                {
                    foreach (var server in iServers)
                    {
                        server.Resume();
                    }

                    // After resuming, each address's port entry is rewritten from its first
                    // server, so published ports follow what the servers report. Addresses with no
                    // server are skipped.
                    foreach (var addressProperties in addresses)
                    {
                        if (serverLookup[addressProperties].Count > 0)
                        {
                            addressProperties["port"] = serverLookup[addressProperties][0].Port.ToString();
                        }
                    }
                });
            }

            // Each time the delegate's result is enumerated, it lazily walks every server's
            // diagnostics in turn.
            iProperties["cyretro.TcpDiagnosticsFunction"] = new Func<IEnumerable<Tcp.ITcpSessionDiagnostics>>(GetTcpDiagnostics);
        }

        IEnumerable<Tcp.ITcpSessionDiagnostics> GetTcpDiagnostics()
        {
            foreach (var server in iServers)
            {
                foreach (var diag in server.GetTcpDiagnostics())
                {
                    yield return diag;
                }
            }
        }
        
        /// <summary>
        /// Keeps only InterNetwork (IPv4) addresses in resolver order, and that order decides which
        /// address is bound first with the requested port.
        /// </summary>
        IEnumerable<IPAddress> GetIpV4Addresses(IEnumerable<IPAddress> aAddresses)
        {
            foreach (var address in aAddresses)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    yield return address;
                }
            }
        }

        #region IHttpSessionHandler Members

        /// <summary>
        /// Builds the OWIN environment for one request and calls the application. aCallback is
        /// invoked on both the handled and the unhandled path.
        /// </summary>
        public void Process(IHttpRx aRequest, IHttpTxHandler aResponseHandler, System.Threading.CancellationToken aCancellationToken, Action aCallback)
        {
            var environment = new OwinEnvironment(aRequest, aResponseHandler, aCancellationToken, aCallback);
            var task = iApp(environment);

            // A null task means the application did not take the request, so the exchange
            // completes at once with status 404.
            if (task == null)
            {
                // Application didn't handle request.
                // Return 404.

                environment.SetStatusCode(404);

                aCallback();
            }
            else
            {
                // aCallback runs whether the task succeeds or faults; exceptions are written to the
                // console and a 500 status is set.
                task.ContinueWith((t)=>
                {
                    try
                    {
                        // The task has already finished here, so Wait does not block. It rethrows
                        // a fault or a cancellation as an AggregateException.
                        t.Wait();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                        environment.SetStatusCode(500);
                    }

                    aCallback();
                });
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes each server in creation order.
        /// </summary>
        public void Dispose()
        {
            foreach (var server in iServers)
            {
                server.Dispose();
            }
        }

        #endregion
    }
}
