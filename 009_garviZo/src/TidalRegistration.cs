/*
 * Contacts a registration endpoint for the house's products and exposes the reply as a watchable
 * Job. A RoomsWatcher keeps a filtered list of topology registrations current, a timer starts the
 * first contact after a startup wait, and Refresh starts one on demand. Each contact runs on the
 * topology network's scheduler: it clears the Job, posts the products with the install id and a
 * fixed context string, and on reply sets the Job from the response's callback and banner strings.
 * The result goes to the constructor's callback for timer contacts and to the caller's callback
 * for Refresh.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using CyreTro.Os.App;
using meldaTo;

namespace garviZo
{
    public class TidalRegistration : IRegistration, IDisposable
    {
        /// <summary>
        /// Default wait handed to the timer's FireIn by the shorter constructor; the longer
        /// constructor lets the caller choose another.
        /// </summary>
        public static readonly uint kTidalRegistrationDialogStartupWait = 5000;

        /// <summary>
        /// Exact, case-sensitive manufacturer name that SetRegistration uses to choose which
        /// registrations are posted.
        /// </summary>
        private static readonly string kManufacturerPeldevio = "Peldevio";
        private readonly DisposeHandler iDisposeHandler;
        private readonly IRegistrationEndpoint iRegistrationEndpoint;
        /// <summary>
        /// Holds the latest callback/banner pair from the server; it is reset to Job.Empty at the
        /// start of every contact.
        /// </summary>
        private readonly Watchable<Job> iJob;
        private readonly Watchable<DateTime> iNextContact;
        private readonly SafeTimer iTimer;
        private readonly IStandardHouse iHouse;
        private readonly RoomsWatcher iWatcher;
        private readonly ITopologyNetwork ITopologyNetwork;
        private readonly string iInstallId;
        /// <summary>
        /// Replaced as a whole by SetRegistration and never edited in place, so each contact
        /// enumerates one complete list.
        /// </summary>
        private IEnumerable<ITopologyRegistration> iRegistration;
        /// <summary>
        /// Receives the result of timer-driven contacts; Refresh passes its own callback instead.
        /// </summary>
        private Action<bool> iCallback;
        private ILog iLog;

        public TidalRegistration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, string aInstallId, Action<bool> aCallback, ILog aLog)
            : this(aHouse, aRegistrationEndpoint, aNextContact, aInstallId, aCallback, aLog, kTidalRegistrationDialogStartupWait)
        { }

        /// <summary>
        /// Creates the watchables on the house network, subscribes the rooms watcher, then arms the
        /// timer so that Contact() fires after the given wait.
        /// </summary>
        public TidalRegistration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, string aInstallId, Action<bool> aCallback, ILog aLog, uint aTidalRegistrationDialogStartupWait)
        {
            iDisposeHandler = new DisposeHandler();

            iCallback = aCallback;
            iHouse = aHouse;
            ITopologyNetwork = aHouse.Network;

            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;
            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            iTimer = new SafeTimer(Contact);
            iTimer.FireIn(aTidalRegistrationDialogStartupWait);
            iLog = aLog;
        }

        // This is how the IRegistration is expecting to retrieve this data
        public IWatchable<Job> Action
        {
            get
            {
                // Read under the dispose handler's lock, the same guard Refresh takes.
                using (iDisposeHandler.Lock())
                {
                    return iJob;
                }
            }
        }

        public IWatchable<DateTime> NextContact
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iNextContact;
                }
            }
        }

        public void Dispose()
        {
            // The dispose handler goes first, then the watcher is unsubscribed, and the timer is
            // cancelled before it is disposed.
            iDisposeHandler.Dispose();
            iWatcher.Dispose();

            iTimer.Cancel();
            iTimer.Dispose();
            iJob.Dispose();
            iNextContact.Dispose();
        }

        public void Refresh(bool aForceContact, Action<bool> aCallback)
        {
            using (iDisposeHandler.Lock())
            {
                // Cancelling first keeps a pending startup contact from firing in addition to this
                // one.
                iTimer.Cancel();
                Contact(aCallback);
            }
        }

        public bool RemindMeLater()
        {
            // Always false; this class never calls the endpoint's RemindMeLater.
            return false;
        }

        /// <summary>
        /// Timer target: runs a contact and forwards its result to the callback given at
        /// construction.
        /// </summary>
        private void Contact()
        {
            Contact(result =>
            {
                iCallback(result);
            });
        }

        private void Contact(Action<bool> aCallback)
        {
            // The work runs on the network scheduler; the post completes asynchronously, and its
            // continuation hands off to ProcessResponse, which schedules back onto the network.
            ITopologyNetwork.Schedule(() =>
            {
                // Clears the earlier callback/banner so watchers see no stale job while the
                // request is outstanding.
                iJob.Update(Job.Empty);
                var products = new JsonArray();
                // One JSON object per filtered registration; with none, an empty products array is
                // still posted.
                foreach (var registration in iRegistration)
                {
                    var product = new JsonObject();
                    var sn = new JsonString(registration.ProductId);
                    product.Add("sn", sn);
                    product.Add("roomName", registration.Room);
                    product.Add("productName", registration.ModelName);
                    product.Add("productImageUri", registration.ProductImageUri);
                    products.Add(product);
                }

                var value = new JsonObject();
                value.Add("products", products);
                value.Add("context", "tidal");
                value.Add("installId", iInstallId);
                iRegistrationEndpoint.Post(value)
                    .ContinueWith(t =>
                    {
                        try
                        {
                            // t.Result rethrows a faulted post as an AggregateException, which is
                            // caught below.
                            ProcessResponse(t.Result, aCallback);
                        }
                        catch (AggregateException ae)
                        {
                            // The caller learns of the failure before the inner exceptions are
                            // examined.
                            aCallback(false);

                            // Web, HTTP and argument errors are logged and counted as handled; any
                            // other inner exception makes Handle throw a new AggregateException
                            // out of this continuation.
                            ae.Handle((x) =>
                            {
                                if (x is WebException || x is HttpRequestException || x is ArgumentException)
                                {
                                    iLog.Write($"Registration contact failed {x.Message}");

                                    return true;
                                }

                                return false;
                            });
                        }

                    });
            });
        }

        private void ProcessResponse(JsonValue aJsonResponse, Action<bool> aCallback)
        {
            ITopologyNetwork.Schedule(() =>
            {
                var registrations = new Dictionary<string, ITopologyRegistration>();
                foreach (var registration in iRegistration)
                {
                    if (!registrations.ContainsKey(registration.ProductId))
                    {
                        registrations.Add(registration.ProductId, registration);
                    }

                }

                // A reply that is not a JSON object leaves Job as Job.Empty but still reports
                // success.
                if (aJsonResponse is JsonObject)
                {
                    var jsonObject = aJsonResponse as JsonObject;
                    string callback = null;
                    string banner = null;
                    // Only non-empty string values are taken; absent or non-string keys stay null,
                    // e.g. {"banner":"Hi"} yields Job(null, "Hi").
                    foreach (var item in jsonObject)
                    {
                        if (item.Key == "callback")
                        {
                            var value = item.Value as JsonString;
                            if (value != null && !string.IsNullOrEmpty(value.Value))
                            {
                                callback = value.Value;
                            }
                        }

                        if (item.Key == "banner")
                        {
                            var value = item.Value as JsonString;
                            if (value != null && !string.IsNullOrEmpty(value.Value))
                            {
                                banner = value.Value;
                            }
                        }
                    }
                    iJob.Update(new Job(callback, banner));
                }

                // Here success means that a reply arrived, whatever it contained.
                aCallback(true);
            });
        }

        private string GetStringValue(JsonObject aValue, string aKey)
        {
            var value = aValue[aKey];
            if (value != null)
            {
                var jsonString = value as JsonString;
                if (jsonString != null)
                {
                    return jsonString.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps only registrations whose ManufacturerName equals kManufacturerPeldevio and swaps
        /// in the new list; e.g. three registrations with one match leave a one-item list.
        /// </summary>
        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            var list = new List<ITopologyRegistration>();
            foreach (var registration in aRegistration)
            {
                if (registration.ManufacturerName == kManufacturerPeldevio)
                {
                    list.Add(registration);
                }
            }
            iRegistration = list;
        }

        /// <summary>
        /// Subscribes to the house's registration set and mirrors every open, update and close into
        /// the owner through SetRegistration.
        /// </summary>
        private class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly TidalRegistration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, TidalRegistration aRegistration)
            {
                iDisposeHandler = new DisposeHandler();
                iHouse = aHouse;
                iRegistration = aRegistration;
                iHouse.Registrations.AddWatcher(this);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();

                // Unsubscription is handed to the network's Execute rather than done directly on
                // the caller's thread.
                iHouse.Network.Execute(() =>
                {
                    iHouse.Registrations.RemoveWatcher(this);
                });
            }

            public void ItemOpen(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemUpdate(string aId, IEnumerable<ITopologyRegistration> aValue, IEnumerable<ITopologyRegistration> aPrevious)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemClose(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                // On close the owner gets an empty list, so later contacts post no products.
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }
        }
    }
}
