/*
 * Adds an observable stream of account id strings to the device capability watcher.
 */
using System;

namespace StreamingService
{
    internal interface IAirableRadioDeviceCapabilityWatcher : IDeviceCapabilityWatcher
    {
        IObservable<String> AccountId { get; }
    }
}
