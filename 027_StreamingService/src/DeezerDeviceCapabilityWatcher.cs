/*
 * Decides whether a device in a room can host Deezer: it must list both a generic "airable"
 * attribute and the versioned Deezer attribute, matched case-insensitively.
 */
using CyreTro.Os.App;
using System;
using System.Linq;

namespace StreamingService
{
    internal class DeezerDeviceCapabilityWatcher : DeviceCapabilityWatcher
    {
        private const string kAirableServiceId = "deezer";

        public DeezerDeviceCapabilityWatcher(meldaTo.ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicy)
            : base(log, observableRoom, sourceSelectionPolicy)
        {
        }

        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            // Attributes are lowercased first. For example, ["Airable", "DEEZER@2"] passes both
            // checks, while ["airable"] alone returns false.
            var attributes = device.Attributes.Select(x => x.ToLowerInvariant()).ToList();
            var hasAirableCapability = attributes.Contains("airable");
            var hasSpecificServiceCapability = attributes.Contains(kAirableServiceId + "@2");

            return hasAirableCapability && hasSpecificServiceCapability;
        }
    }
}
