/*
 * Finds hosts advertising the cyretro service through Zeroconf and pushes each host's "upnp"
 * property into one of two subjects. One subject is fed by a resolve call and the other by live
 * announcements. Both paths go through CyreTroServiceHandler, which logs and drops any host that
 * lacks the service or the property. Subscriptions are kept in fields so that
 * StopListeningForCyreTroServices and Dispose can end them.
 */
using meldaTo;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zeroconf;

namespace SydeLia
{
    /// <summary>
    /// Turns zero-configuration results for the cyretro-media service into a stream of each
    /// host's "upnp" property value, the device description.
    /// </summary>
    public class SydeLiaClient : ISydeLiaClient, IDisposable
    {
        public static readonly TimeSpan kSearchTime = TimeSpan.FromSeconds(10);

        const string kCyretroDomainString = "_cyretro._tcp.local.";
        const string kUpnpServiceKey = "upnp";
        /// <summary>
        /// Both subjects are created once per instance and reused across calls, so a returned
        /// stream delivers only values pushed after the caller subscribes.
        /// </summary>
        Subject<string> browsingDeviceXmlObservable;
        Subject<string> listeningDeviceXmlObservable;

        private readonly ILog log;
        IDisposable cyreTroServiceSearchSubscription;
        IDisposable cyreTroServiceAnnouncementSubscription;

        public SydeLiaClient(ILog log)
        {
            this.log = log;
            browsingDeviceXmlObservable = new Subject<string>();
            listeningDeviceXmlObservable = new Subject<string>();
        }       

        public IObservable<string> BrowseForCyreTroServicesOnTheDomain()
        {
            // DistinctUntilChanged drops a host only when it equals the one just before it, so
            // repeats that are not adjacent still reach the subject.
            cyreTroServiceSearchSubscription = ZeroconfResolver.Resolve(kCyretroDomainString)
                                                                .DistinctUntilChanged()
                                                                .Subscribe(zcHost =>
                                                                    {
                                                                        CyreTroServiceHandler(zcHost, browsingDeviceXmlObservable);                                                                        
                                                                    });                                                            
            return browsingDeviceXmlObservable;
        }

        public IObservable<string> ListenForCyreTroServicesOnDomain()
        {
            // Ending any earlier announcement subscription first keeps repeated calls from feeding
            // the subject twice for each announcement.
            cyreTroServiceAnnouncementSubscription?.Dispose();
            // The filter passes only announcements whose host has the cyretro domain string as a
            // service key; no other announcement reaches the handler.
            cyreTroServiceAnnouncementSubscription = ZeroconfResolver.ListenForAnnouncementsAsync()
                                                                      .Where(sa => sa.Host.Services.ContainsKey(kCyretroDomainString))
                                                                      .Subscribe(sa =>
                                                                        {                                                                
                                                                            CyreTroServiceHandler(sa.Host, listeningDeviceXmlObservable);
            });
            return listeningDeviceXmlObservable;
        }
        public void StopListeningForCyreTroServices()
        {            
            // The listening subject is not completed here, so subscribers get no OnCompleted, and
            // a later listen call resumes pushing into the same stream.
            cyreTroServiceAnnouncementSubscription?.Dispose();
        }        

        private void CyreTroServiceHandler(IZeroconfHost zeroconfHost, Subject<string> deviceXmlSubject)
        {
            try
            {
                // The service is matched by Name rather than by key. With no match, FirstOrDefault
                // yields a default pair whose null Value throws. A missing "upnp" key makes First
                // throw. Both cases land in the catch. Only the first property set is searched.
                var kvPair = zeroconfHost.Services
                                        .FirstOrDefault(s => s.Value.Name == kCyretroDomainString)
                                        .Value
                                        .Properties
                                        .First()
                                        .First(prop => prop.Key == kUpnpServiceKey);

                
                string upnpDeviceXml = kvPair.Value;

                deviceXmlSubject.OnNext(upnpDeviceXml);
            }
            catch
            {
                // Failures are logged rather than sent to OnError, so one bad host does not end
                // the stream for later hosts.
                log.With(nameof(SydeLiaClient), nameof(CyreTroServiceHandler))
                    .Write("Failed to retrieve device XML from the service");
            }
        }
        
        private void DisposeSubscriptions()
        {            
            cyreTroServiceSearchSubscription?.Dispose();
            cyreTroServiceAnnouncementSubscription?.Dispose();                        
        }
        public void Dispose()
        {            
            Dispose(true);   
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {                                  
                DisposeSubscriptions();

                // Because the field is set to null, a repeat Dispose skips this subject through
                // the null-conditional call.
                browsingDeviceXmlObservable?.Dispose();
                browsingDeviceXmlObservable = null;                
            }            
        }
    }
}
