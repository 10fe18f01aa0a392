/*
 * Publishes a room's channel, metadata, metatext and details as one SelectedRoomInfo action,
 * depending on whether the room is active. Each Active value is mapped to an inner stream, and
 * Switch unsubscribes from the previous inner stream whenever Active changes. While the room is
 * active, the four live sources are combined and a new action is dispatched on any change once all
 * four have produced a value. While it is inactive, a single action with all four fields null is
 * dispatched.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Redux;

using CyreTro.Os.App;
using bravarex.Core.SelectedRoom.Store;
using Core.Common.Support.Store;

namespace bravarex.Core.House.Watchers
{
    class RoomInfoWatcher : AsyncDispatchWatcher
    {
        readonly CompositeDisposable disposables;

        public RoomInfoWatcher(string roomId, IStandardRoomInfo controller, IStore<AppState> store) : base(store)
        {
            disposables = new CompositeDisposable();

            var watcher = controller.Active.ToObservable()
                .Select(active =>
                {
                    // This runs once per Active change, before the new inner stream is subscribed.
                    ClearQueuedActions();

                    if (active)
                    {
                        return controller.Channel.ToObservable()
                            .CombineLatest(controller.Metadata.ToObservable(),
                                            controller.Metatext.ToObservable(),
                                            controller.Details.ToObservable(),
                                (channel, metadata, metatext, infodetails) => new
                                {
                                    Channel = channel,
                                    Metadata = metadata,
                                    Metatext = metatext,
                                    InfoDetails = infodetails,
                                });
                    }

                    // Four single-value null streams combine into exactly one all-null item. That
                    // item is what clears the room's info when the room becomes inactive.
                    return Observable.Return((IInfoChannel)null)
                            .CombineLatest(Observable.Return((IInfoMetadata)null),
                                            Observable.Return((IInfoMetatext)null),
                                            Observable.Return((IInfoDetails)null),
                                (channel, metadata, metatext, infodetails) => new
                                {
                                   Channel = channel,
                                   Metadata = metadata,
                                   Metatext = metatext,
                                   InfoDetails = infodetails,
                                });
                })
                .Switch()
                .Subscribe(r =>
                {
                    Dispatch(new SelectedRoomInfo(roomId, r.Channel, r.Metadata, r.Metatext, r.InfoDetails));
                });
            disposables.Add(watcher);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposables.Dispose();
            }

            base.Dispose(true);
        }
    }
}
