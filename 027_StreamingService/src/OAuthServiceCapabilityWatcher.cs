/*
 * Exposes whether the device the base watcher currently holds offers an OAuth service and, if it
 * does, that service as a watchable. The constructor passes its arguments straight to the base.
 */
using System;

using meldaTo;

using CyreTro.Os.App;

namespace StreamingService
{
    internal class OAuthServiceCapabilityWatcher : DeviceCapabilityWatcher
    {
        public OAuthServiceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicyDelegate)
            : base(log, observableRoom, sourceSelectionPolicyDelegate)
        {
        }

        public bool HasOAuthService
        {
            // Yields false, not an exception, while no device is current.
            get { return CurrentDevice?.HasOAuthService ?? false; }
        }

        public IWatchable<INeverNull<IProxyOAuth>> OAuthService
        {
            get
            {
                // Callers must check HasOAuthService first, since CurrentDevice may be null or
                // lack the service.
                Do.Assert(HasOAuthService, "Have you checked 'HasOAuthService' first?");
                return CurrentDevice.OAuthService;
            }
        }

        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            return device.HasOAuthService;
        }
    }
}
