// Stand-in of the Zeroconf library (not served here): ZeroconfResolver's observable Resolve and
// ListenForAnnouncementsAsync, handing the mDNS work on to Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using Makaretu.Dns;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        static readonly TimeSpan kScanTime = TimeSpan.FromSeconds(2);

        // Setting: true keeps mDNS on the loopback interface (discovery on this machine only);
        // false leaves the choice to Makaretu (every interface that is up).
        public static bool LoopbackOnly { get; set; }

        // Asks once for the instances of the protocol (e.g. "_http._tcp.local.") and hands on each
        // responding host that offers it; completes after the scan time.
        public static IObservable<IZeroconfHost> Resolve(string protocol)
        {
            string name = FullName(protocol);
            return Observable.Create<IZeroconfHost>(observer =>
            {
                var mdns = Start(observer, host => host.Services.ContainsKey(name), host => host,
                    m => m.SendQuery(new DomainName(name.TrimEnd('.')), DnsClass.IN, DnsType.PTR));
                var timer = Observable.Timer(kScanTime).Subscribe(_ => { lock (observer) observer.OnCompleted(); });
                return () => { timer.Dispose(); Stop(mdns); };
            });
        }

        // Hands on every host that announces or answers with services, until unsubscribed.
        public static IObservable<ServiceAnnouncement> ListenForAnnouncementsAsync()
        {
            return Observable.Create<ServiceAnnouncement>(observer =>
            {
                var mdns = Start(observer, host => host.Services.Count > 0, host => new ServiceAnnouncement(host), null);
                return () => Stop(mdns);
            });
        }

        static MulticastService Start<T>(IObserver<T> aObserver, Func<IZeroconfHost, bool> aWanted, Func<IZeroconfHost, T> aMap, Action<MulticastService> aOnInterfaces)
        {
            var mdns = LoopbackOnly ? new MulticastService(_ => NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)) : new MulticastService();
            mdns.AnswerReceived += (s, e) =>
            {
                IZeroconfHost host = ToHost(e.Message);
                if (aWanted(host))
                {
                    lock (aObserver) aObserver.OnNext(aMap(host));
                }
            };
            if (aOnInterfaces != null)
            {
                mdns.NetworkInterfaceDiscovered += (s, e) => aOnInterfaces(mdns);
            }
            mdns.Start();
            return mdns;
        }

        static void Stop(MulticastService aService)
        {
            aService.Stop();
            aService.Dispose();
        }

        static string FullName(string aName) => aName.TrimEnd('.') + ".";

        // One host per message: a service per PTR record, keyed by the PTR name (with the trailing
        // dot), its properties one dictionary per TXT record of the instance.
        static ZeroconfHost ToHost(Message aMessage)
        {
            var records = aMessage.Answers.Concat(aMessage.AdditionalRecords).ToList();
            var host = new ZeroconfHost();
            foreach (var ptr in records.OfType<PTRRecord>())
            {
                var properties = records.OfType<TXTRecord>()
                    .Where(t => t.Name == ptr.DomainName)
                    .Select(t => (IReadOnlyDictionary<string, string>)ToProperties(t.Strings))
                    .ToList();
                string name = FullName(ptr.Name.ToString());
                host.ServiceMap[name] = new Service { Name = name, Properties = properties };
            }
            return host;
        }

        static Dictionary<string, string> ToProperties(IEnumerable<string> aStrings)
        {
            var properties = new Dictionary<string, string>();
            foreach (var s in aStrings)
            {
                int i = s.IndexOf('=');
                properties.TryAdd(i < 0 ? s : s.Substring(0, i), i < 0 ? string.Empty : s.Substring(i + 1));
            }
            return properties;
        }
    }
}
