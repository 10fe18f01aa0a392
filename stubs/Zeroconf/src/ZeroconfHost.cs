// Stand-in of the Zeroconf library (not served here): the host, service and announcement types SydeLia reads.
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    /// <summary>
    /// Zeroconf's IZeroconfHost also gives the host's id, display name and IP addresses; this stub
    /// has Services only.
    /// </summary>
    public interface IZeroconfHost
    {
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public class ServiceAnnouncement
    {
        internal ServiceAnnouncement(IZeroconfHost aHost) { Host = aHost; }
        public IZeroconfHost Host { get; }
    }

    internal class Service : IService
    {
        public string Name { get; set; }
        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
    }

    internal class ZeroconfHost : IZeroconfHost
    {
        public Dictionary<string, IService> ServiceMap { get; } = new Dictionary<string, IService>();
        public IReadOnlyDictionary<string, IService> Services => ServiceMap;
    }
}
