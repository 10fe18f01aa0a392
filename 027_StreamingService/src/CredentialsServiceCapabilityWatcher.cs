/*
 * Exposes whether the device the base watcher currently holds offers a credentials service and, if
 * it does, that service as a watchable. The constructor passes the log, observable room and
 * source-selection policy straight to the base.
 */
using System;

using meldaTo;

using CyreTro.Os.App;

namespace StreamingService
{
    internal class CredentialsServiceCapabilityWatcher : DeviceCapabilityWatcher
    {
        public CredentialsServiceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicyDelegate)
            : base(log, observableRoom, sourceSelectionPolicyDelegate)
        {
        }

        public bool HasCredentialsService
        {
            // Yields false, not an exception, while no device is current.
            get { return CurrentDevice?.HasCredentialsService ?? false; }
        }

        public IWatchable<INeverNull<IProxyCredentials>> CredentialsService
        {
            get
            {
                // Callers must check HasCredentialsService first, since CurrentDevice may be null
                // or lack the service.
                Do.Assert(HasCredentialsService, "Have you checked 'HasCredentialsService' first?");
                return CurrentDevice.CredentialsService;
            }
        }

        /// <summary>
        /// Overrides the base's capability test with the credentials-service flag.
        /// </summary>
        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            return device.HasCredentialsService;
        }
    }
}
