/*
 * Schedules contacts with a registration endpoint for the house's products from one manufacturer
 * and publishes the results as two watchables: the next job to act on and the next contact time. A
 * nested watcher keeps the product list in step with the house's registrations, filtering it by
 * manufacturer name. A SafeTimer fires Contact at the next contact time. Contact builds a JSON
 * request on the network thread and posts it. The reply may set a callback job and a new check-in
 * time, which re-arms the timer. Refresh and the "refresh" command run a contact at once, and
 * Dispose cancels the timer and tears down the watcher and watchables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using CyreTro.Os.App;
using meldaTo;

namespace garviZo
{

    public class Registration : IRegistration, IMockable, IDisposable
    {
        /// <summary>
        /// Default delay in milliseconds (15 seconds), used when a contact is overdue or forced.
        /// </summary>
        public static readonly uint kRegistrationDialogStartupWait = 15*1000;
        private readonly DisposeHandler iDisposeHandler;
        private readonly IRegistrationEndpoint iRegistrationEndpoint;
        private readonly Watchable<Job> iJob;
        private readonly Watchable<DateTime> iNextContact;
        private readonly SafeTimer iTimer;
        private readonly IStandardHouse iHouse;
        private readonly RoomsWatcher iWatcher;
        /// <summary>
        /// The network the house runs on; contact work, reply handling and failure recovery are all
        /// queued onto it with Schedule.
        /// </summary>
        private readonly ITopologyNetwork ITopologyNetwork;
        /// <summary>
        /// The filtered product list, replaced as a whole by SetRegistration whenever the watcher
        /// reports; it stays null until the first report.
        /// </summary>
        private IEnumerable<ITopologyRegistration> iRegistration;
        private readonly string iInstallId;
        private uint iRegistrationDialogStartupWait;
		private ILog iLog;
        private static readonly string kManufacturerPeldevio = "Peldevio";

        public Registration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, bool aForceContact, string aInstallId, ILog aLog)
       :this(aHouse, aRegistrationEndpoint, aNextContact, aForceContact, aInstallId, aLog, kRegistrationDialogStartupWait)
        {

        }
        /// <summary>
        /// The wait parameter overrides the startup delay. The watcher is registered before
        /// SetNextContact arms the timer.
        /// </summary>
        public Registration(IStandardHouse aHouse, IRegistrationEndpoint aRegistrationEndpoint, DateTime aNextContact, bool aForceContact, string aInstallId, ILog aLog, uint aRegistrationDialogStartupWait)
        {
            iDisposeHandler = new DisposeHandler();
            iRegistrationDialogStartupWait = aRegistrationDialogStartupWait;
			iLog = aLog;
            iHouse = aHouse;
            ITopologyNetwork = aHouse.Network;
            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;
            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            iTimer = new SafeTimer(Contact);
            SetNextContact(aForceContact, aNextContact);
        }

        /// <summary>
        /// Disposal order: the handler, then the watcher (which removes itself on the network
        /// thread), then the timer is cancelled before it is disposed, and finally both watchables.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iWatcher.Dispose();
            iTimer.Cancel();
            iTimer.Dispose();
            iJob.Dispose();
            iNextContact.Dispose();
        }

        public IWatchable<Job> Action
        {
            get
            {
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

        /// <summary>
        /// Cancels any pending timed contact and runs one now. The callback gets true once a reply
        /// has been handled and false if the post failed. With no products and aForceContact false,
        /// the contact returns early and the callback is never invoked.
        /// </summary>
        public void Refresh(bool aForceContact, Action<bool> aCallback)
        {
            using (iDisposeHandler.Lock())
            {
                iTimer.Cancel();
                Contact(aForceContact, aCallback);
            }
        }

        /// <summary>
        /// Hands the current filtered list and install id to the endpoint; the endpoint call blocks
        /// until its post completes.
        /// </summary>
        public bool RemindMeLater()
        {
            return iRegistrationEndpoint.RemindMeLater(iRegistration, iInstallId);
        }

        private void SetNextContact(DateTime aNextContact)
        {
            SetNextContact(false, aNextContact);
        }

        /// <summary>
        /// Publishes the time, then arms the timer. A time already past, or a forced contact, fires
        /// after the startup wait rather than immediately. With the default wait, a time 90 seconds
        /// ahead gives FireIn(90000), and a time 10 seconds ago gives FireIn(15000).
        /// </summary>
        private void SetNextContact(bool aForceContact, DateTime aNextContact)
        {
            iNextContact.Update(aNextContact);
            TimeSpan ts = aNextContact.Subtract(DateTime.Now);
            if (ts.TotalMilliseconds < 0 || aForceContact)
            {
                iTimer.FireIn(iRegistrationDialogStartupWait);
            }
            else
            {
                iTimer.FireIn((uint)ts.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Timer entry point: an unforced contact whose result is discarded.
        /// </summary>
        private void Contact()
        {
            Contact(false, result => { });
        }

        private void Contact(bool aForceContact, Action<bool> aCallback)
        {
            ITopologyNetwork.Schedule(() =>
            {
                // With no products, only a forced contact goes ahead, and its request carries an
                // empty products array.
                if (iRegistration.Count() == 0 && !aForceContact)
                {
                    return;
                }
           
                // The job is cleared first, so watchers never see an old callback while the new
                // request is in flight.
                iJob.Update(Job.Empty);
                JsonObject request = new JsonObject();
                JsonArray array = new JsonArray();
                // Each product becomes an object with its ProductId as sn, plus its room, model
                // name and image URI; two products give a products array of two objects.
                foreach (ITopologyRegistration registration in iRegistration)
                {
                    JsonObject jsonObject = new JsonObject();
                    JsonString sn = new JsonString(registration.ProductId);
                    jsonObject.Add("sn", sn);                       
                    jsonObject.Add("roomName", registration.Room);
                    jsonObject.Add("productName", registration.ModelName);
                    jsonObject.Add("productImageUri", registration.ProductImageUri);
                    array.Add(jsonObject);
                }
                request.Add("products", array);
                request.Add("overrideIgnore", aForceContact);
                request.Add("installId", iInstallId);
                // t.Result throws an AggregateException when Post fails; the next contact is
                // re-armed and the callback gets false on the network thread, and any error other
                // than WebException, HttpRequestException or ArgumentException is thrown again.
                iRegistrationEndpoint.Post(request).ContinueWith(t =>
                {
                    try
                    {
                        // A successful post hands the parsed reply to ProcessResponse, which does
                        // its work on the network thread.
                        ProcessResponse(aForceContact, t.Result, aCallback);
                    } 
                    catch (AggregateException ae)
                    {
                        ITopologyNetwork.Schedule(() =>
                        {
                            SetNextContact(iNextContact.Value);
                            aCallback.Invoke(false);
                        });
                        // Handle rethrows only the errors it does not match, wrapped in a new
                        // AggregateException. The timer and callback have already been rescheduled
                        // above either way.
                        ae.Handle(e =>
                        {
                            if (e is WebException || e is HttpRequestException || e is ArgumentException)
                            {
                                iLog.Write("Registration contact failed " + e.Message);
                                return true;
                            }
                            return false;
                        });
                    }
                });
            });
        }

        private void ProcessResponse(bool aForcedContact, JsonValue aJsonResponse, Action<bool> aCallback)
        {
            ITopologyNetwork.Schedule(() =>
            {
                Dictionary<string, ITopologyRegistration> registrations = new Dictionary<string, ITopologyRegistration>();
                foreach (ITopologyRegistration registration in iRegistration)
                {
                    if (!registrations.ContainsKey(registration.ProductId))
                    {
                        registrations.Add(registration.ProductId, registration);
                    }                    
                }            
                
                // A reply that is not a JSON object leaves the job empty, as cleared before the
                // post, and still reports true to the callback.
                if(aJsonResponse is JsonObject)
                {
                    foreach (KeyValuePair<string, JsonValue> pair in aJsonResponse as JsonObject)
                    {
                        // A callback string becomes a Job carrying the forced flag; a missing,
                        // non-string or empty value clears the job.
                        if (pair.Key == "callback")
                        {
                            JsonString value = pair.Value as JsonString;
                            if (value == null || String.IsNullOrEmpty(value.Value))
                            {
                                iJob.Update(Job.Empty);
                            }
                            else
                            {
                                iJob.Update(new Job(value.Value, aForcedContact));
                            }
                        }
                        else if (pair.Key == "nextCheckin")
                        {
                            JsonString value = pair.Value as JsonString;
                            if (value != null && !String.IsNullOrEmpty(value.Value))
                            {
                                try
                                {
                                    // nextCheckin must match the "r" pattern (RFC 1123, ending in
                                    // GMT). A value that fails to parse is ignored and leaves the
                                    // timer as it was.
                                    SetNextContact(DateTime.ParseExact(value.Value, "r", CultureInfo.InvariantCulture));
                                } catch { }
                            }
                        }
                    }
                }

                aCallback.Invoke(true);
            });
        }

        private string GetStringValue(JsonObject aValue, string aKey)
        {
            JsonValue value = aValue[aKey];
            if (value != null && value is JsonString)
            {
                return (value as JsonString).Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Watches the house's registration list and forwards each open, update and close to
        /// SetRegistration. A close stores an empty list, so later unforced contacts return early.
        /// </summary>
        class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly Registration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, Registration aRegistration)
            {
                iDisposeHandler = new DisposeHandler();
                iHouse = aHouse;
                iRegistration = aRegistration;
                iHouse.Registrations.AddWatcher(this);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                // The watcher is removed from the list through Network.Execute rather than
                // directly on the disposing thread.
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
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }
        }
        /// <summary>
        /// Copies only entries whose manufacturer name matches the constant exactly
        /// (case-sensitive) into a new list, which then replaces the stored one.
        /// </summary>
        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            List<ITopologyRegistration> list = new List<ITopologyRegistration>();
            foreach (ITopologyRegistration registration in aRegistration)
            {
                if (registration.ManufacturerName == kManufacturerPeldevio)
                {
                    list.Add(registration);
                }
            }
            iRegistration = list;
        }

        /// <summary>
        /// Only the first argument is checked, ignoring case. "refresh" forces a contact whose
        /// callback cancels the timer, and that runs after any nextCheckin in the reply has
        /// re-armed it. Any other word throws NotSupportedException, and an empty sequence makes
        /// First throw.
        /// </summary>
        public void Execute(IEnumerable<string> aValue)
        {
            if (aValue.First().ToLowerInvariant() == "refresh")
            {
                Refresh(true, result =>
                {
                    iTimer.Cancel();
                });
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
