/*
 * Decides whether a room's device supports one Airable-backed service by overriding the capability
 * test of the base watcher, which takes the room stream and the selection policy.
 */
using System;
using System.Linq;
using CyreTro.Os.App;
using meldaTo;


namespace StreamingService.Airable
{
    internal class AirableDeviceCapabilityWatcher : DeviceCapabilityWatcher
    {
        private readonly string airableServiceId;

        public AirableDeviceCapabilityWatcher(ILog log,
                                              IObservable<IStandardRoom> observableRoom,
                                              SourceSelectionPolicyDelegate sourceSelectionPolicy,
                                              string airableServiceId)
            : base(log, observableRoom, sourceSelectionPolicy)
        {
            this.airableServiceId = airableServiceId;
        }

        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            // Only the attributes are lower-cased, not airableServiceId: attributes Airable and
            // SVC1 match the id svc1 but not SVC1.
            var lowerCaseAttributes = device.Attributes.Select(x => x.ToLowerInvariant()).ToList();
            var deviceHasAirableSupport = lowerCaseAttributes.Contains("airable");
            var deviceHasThisServiceSupport = lowerCaseAttributes.Contains(airableServiceId);
            return deviceHasAirableSupport && deviceHasThisServiceSupport;
        }
    }
}
