/*
 * Keeps one room's name, product image and grouped flag in step with the app's Redux store. The
 * constructor subscribes to the store, and each state that gets through rewrites those properties
 * through SetProperty, which notifies any bindings. IsSelected is the only property with a public
 * setter. Disposing ends the store subscription.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.House.Store;
using MvvmCross.ViewModels;
using meldaTo;
using Redux;

namespace bravarex.Core.House.ViewModels
{
    public class GroupableRoomViewModel : MvxViewModel, IGroupableRoomViewModel, IDisposable
    {
        private readonly ILog log;
        private readonly IDisposable storeSubscription;
        private bool isGrouped;
        private string roomName;
        private string productImage;
        private bool isSelected;

        public GroupableRoomViewModel(string roomId, ILog log, IStore<AppState> store)
        {
            this.log = log;

            Id = roomId;

            // The anonymous-type key compares its two members with Equals, so a state gets through
            // only when the room cache or the listeners value differs from the previous one. Other
            // changes to the store are skipped.
            storeSubscription = store
                .DistinctUntilChanged(state => new
                    { roomCache = state.House.RoomCache, listeners = state.House.Listeners })
                .Subscribe(state =>
                    {
                        UpdateViewModel(state.House.RoomCache, state.House.Listeners);
                        return;
                    }
                );
        }

        public string Id { get; }

        public string Name
        {
            get => roomName;

            private set => SetProperty(ref roomName, value);
        }

        public string ProductImageUri
        {
            get => productImage;

            private set => SetProperty(ref productImage, value);
        }

        public bool IsGrouped
        {
            get => isGrouped;

            private set => SetProperty(ref isGrouped, value);
        }

        public bool IsSelected
        {
            get => isSelected;

            set => SetProperty(ref isSelected, value);
        }

        private void UpdateViewModel(
            System.Collections.Generic.IDictionary<string, RoomState> roomCache,
            System.Collections.Generic.IReadOnlyDictionary<string,
                System.Collections.Generic.IReadOnlyCollection<ListeningRoomState>> listeners)
        {
            try
            {
                // A room that is missing from the cache gets an empty name and image instead of a
                // lookup exception.
                Name = roomCache.ContainsKey(Id) ? roomCache[Id].Name : string.Empty;
                // The room counts as grouped if its Id appears in any listener collection, under
                // whichever key.
                IsGrouped = listeners.Values.SelectMany(v => v.AsEnumerable())
                    .Any(r => r.Id == Id);
                ProductImageUri = roomCache.ContainsKey(Id) ? roomCache[Id].ProductImage : string.Empty;
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so a failing state does not end the
                // subscription.
                log.With("GroupedRoomViewModel", "UpdateViewModel").Write("Store subscription failed",
                    exception);
            }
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
                // Ends the store updates, which is the only cleanup this class does.
                storeSubscription.Dispose();
            }
        }
    }
}
