/*
 * Sends a usage event to every registered tracking service, or to none while tracking is switched
 * off. The enabled flag is set at construction and can be changed later with SetTrackingEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo;

namespace bravarex.Core.Support.Analytics
{
    internal class TrackingManager : ITrackingManager
    {
        private bool trackingEnabled;
        private readonly IEnumerable<ITrackingService> services;
        private readonly ILog log;

        public TrackingManager(IEnumerable<ITrackingService> services, ILog log, bool trackingEnabled)
        {
            this.services = services;
            this.log = log;

            this.trackingEnabled = trackingEnabled;
        }

        public void SetTrackingEnabled(bool enabled)
        {
            trackingEnabled = enabled;
        }

        public void Track(string key, IDictionary<string, string> data)
        {
            // When tracking is disabled, the method returns before the service checks, so an empty
            // service list only throws while tracking is on.
            if (!trackingEnabled)
                return;

            if (services != null && !services.Any())
                throw new Exception("No tracking services have been added");

            // Services are called in order with no error handling, so an exception from one
            // service stops the calls to the services after it.
            foreach (var service in services)
            {
                service.Track(key, data);
            }
        }
    }
}
