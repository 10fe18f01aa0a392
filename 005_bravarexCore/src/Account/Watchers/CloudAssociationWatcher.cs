/*
 * Wraps one associated local device, forwarding associate, disassociate and challenge requests to
 * it and mirroring its association state and room into the app store. Two watchers created in the
 * constructor turn each reported change into a store action keyed by the device's product id. A
 * dispose handler gates those dispatches, so changes that arrive after disposal are dropped.
 */
#nullable enable
using bravarex.Core.Account.Store;
using MvvmCross;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.DeviceAssociation;
using Redux;

namespace bravarex.Core.Account.Watchers
{
    public class CloudAssociationWatcher : IDisposable
    {
        private readonly IAssociatedLocalDevice cloudAssociation;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Held only so Dispose can stop the watcher.
        /// </summary>
        private readonly IDisposable associationWatcher;
        private readonly IDisposable roomWatcher;
        public CloudAssociationWatcher(IAssociatedLocalDevice cloudAssociation)
        {
            this.cloudAssociation = cloudAssociation;
            this.disposeHandler = new DisposeHandler();
            this.associationWatcher = this.cloudAssociation.AssociationState.CreateWatcher(UpdateAssociationState);
            this.roomWatcher = this.cloudAssociation.Room.CreateWatcher(UpdateRoom);
        }

        public async Task AssociateDevice()
        {
            await cloudAssociation.Associate();
            // After Associate completes, the store is told the request was sent without waiting
            // for the device's state watcher to report it.
            UpdateAssociationState(ECloudAssociationState.DeviceAssociatedRequestSent);

        }

        public Task DisassociateDevice()
        {
            return cloudAssociation.Disassociate();
        }

        public Task<string> GetChallengeResponse(string challenge)
        {
            return cloudAssociation.GetChallengeResponse(challenge);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed before the watchers, so callbacks arriving while they are torn down
                // dispatch nothing.
                disposeHandler.Dispose();
                this.associationWatcher.Dispose();
                this.roomWatcher.Dispose();
            }
        }

        private void UpdateAssociationState(ECloudAssociationState associationState)
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // The store is resolved from the container on each change rather than kept as a
                // field.
                Mvx.IoCProvider!.Resolve<IStore<AppState>>().Dispatch(new CloudAssociationUpdateDeviceState(cloudAssociation.ProductId, associationState));
            });
        }

        private void UpdateRoom(string room)
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                Mvx.IoCProvider!.Resolve<IStore<AppState>>().Dispatch(new CloudAssociationUpdateRoom(cloudAssociation.ProductId, room));
            });
        }
    }
}
