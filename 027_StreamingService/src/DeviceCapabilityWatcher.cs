using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService
{
    /// <summary>
    /// Follows the current room's sources: the policy picks the source the service needs, its group is the device,
    /// and the subclass says whether that device has the capability.
    /// </summary>
    internal abstract class DeviceCapabilityWatcher : IDeviceCapabilityWatcher
    {
        private readonly ILog log;
        private readonly SourceSelectionPolicyDelegate sourceSelectionPolicy;
        private readonly BehaviorSubject<EDeviceSupportState> state = new BehaviorSubject<EDeviceSupportState>(EDeviceSupportState.NoRoom);
        private readonly IDisposable roomWatcher;

        protected DeviceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicy)
        {
            this.log = log;
            this.sourceSelectionPolicy = sourceSelectionPolicy;
            roomWatcher = observableRoom
                .Select(room => room == null ? Observable.Return<IEnumerable<ITopologySource>>(null) : room.Sources.ToObservable())
                .Switch()
                .Subscribe(OnSourcesChanged);
        }

        public IObservable<EDeviceSupportState> State => state;

        public ITopologyGroup CurrentDevice { get; private set; }

        protected abstract bool DoesDeviceHaveCapabilities(ITopologyGroup device);

        /// <summary>
        /// A null list means no room. A new value is published only when the state or the device changes.
        /// </summary>
        private void OnSourcesChanged(IEnumerable<ITopologySource> sources)
        {
            try
            {
                var device = sources == null ? null : sourceSelectionPolicy(sources)?.Group;
                var newState = sources == null ? EDeviceSupportState.NoRoom
                             : device == null ? EDeviceSupportState.NoSource
                             : DoesDeviceHaveCapabilities(device) ? EDeviceSupportState.Available
                             : EDeviceSupportState.NoFirmwareSupport;

                if (newState == state.Value && device == CurrentDevice)
                {
                    return;
                }

                CurrentDevice = device;
                state.OnNext(newState);
            }
            catch (Exception e)
            {
                log.With(nameof(DeviceCapabilityWatcher), nameof(OnSourcesChanged)).Write("Failed to work out the device's support.", e);
            }
        }

        public void Dispose()
        {
            roomWatcher.Dispose();
            state.Dispose();
        }
    }
}
