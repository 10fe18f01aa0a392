/*
 * Dispatches a room's play time to the store as SelectedRoomTime actions built from a chain of Rx
 * observables. Active decides whether HasTime is watched at all. HasTime decides whether live
 * Duration and Seconds are combined or fixed zeros are sent. Each Switch drops the previous inner
 * stream when the outer value changes, so stale time values stop arriving. The one subscription
 * lives in a CompositeDisposable released on Dispose.
 */
using CyreTro.Os.App;
using Redux;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace bravarex.Core.House.Watchers
{
    internal class RoomTimeWatcher : global::Core.Common.Support.Store.AsyncDispatchWatcher
    {
        private readonly CompositeDisposable disposables;

        public RoomTimeWatcher(string roomId, IStandardRoomTime controller, IStore<AppState> store) : base(store)
        {
            this.disposables = new CompositeDisposable();

            this.disposables.Add(
                controller.Active
                    .ToObservable().Select(active =>
                    {
                        // Runs on each Active emission, before the new inner stream replaces the
                        // old one.
                        this.ClearQueuedActions();
                        if (active)
                            return controller.HasTime.ToObservable();
                        else
                            return Observable.Return(false);
                    }).Switch().Select(hasTime =>
                    {
                        // Example: while inactive, the false from Observable.Return arrives here
                        // and one action with duration 0 and seconds 0 is dispatched. When active,
                        // CombineLatest waits for both Duration and Seconds before its first pair.
                        if (hasTime)
                            return Observable.CombineLatest(
                            controller.Duration.ToObservable(),
                            controller.Seconds.ToObservable(),
                            (duration, seconds) => new { Duration = duration, Seconds = seconds });
                        else
                            return Observable.CombineLatest(
                            Observable.Return(default(uint)),
                            Observable.Return(default(uint)),
                            (duration, seconds) => new { Duration = duration, Seconds = seconds });
                    }).Switch()
                    .Subscribe(r =>
                    {
                        Dispatch(new SelectedRoom.Store.SelectedRoomTime(
                            roomId,
                            r.Duration,
                            r.Seconds));
                    }));

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposables.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
