/*
 * Keeps an observable list of room view models in the same order as a watched room list, so a
 * bound UI follows rooms as they are added, moved and removed. The constructor schedules its own
 * registration as a watcher on the room list. The Ordered* callbacks then edit the list and a
 * dictionary of view models keyed by room id. Until OrderedInitialised is called, adds are made
 * silently, and a single Reset event announces the whole list. Every change event is passed
 * through the injected notify action before it is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CyreTro.Os.App;
using bravarex.Core.House.ViewModels;

namespace bravarex.Core.House
{
    /// <summary>
    /// Also owns the view models it creates, and disposes them when they are removed and when the
    /// collection is disposed.
    /// </summary>
    public class RoomListCollection : ObservableCollection<IRoomViewModel>, IOrderedWatcher<IStandardRoom>, IDisposable
    {
        /// <summary>
        /// Wraps each raise of a collection or property event, so the caller decides where and when
        /// bound listeners see it.
        /// </summary>
        readonly Action<Action> notifyAction;
        readonly IWatchableOrdered<IStandardRoom> roomList;
        readonly Func<string, RoomViewModel> roomViewModelFactory;
        /// <summary>
        /// Room id to view model, kept next to the ordered list so that removal can find the view
        /// model to dispose.
        /// </summary>
        readonly Dictionary<string, RoomViewModel> roomViewModels;
        /// <summary>
        /// False until OrderedInitialised; while false, OrderedAdd skips change events.
        /// </summary>
        bool hasInit;

        public RoomListCollection(IWatchableOrdered<IStandardRoom> roomList, Action<Action> notifyAction, Func<string, RoomViewModel> roomViewModelFactory)
        {
            this.roomList = roomList;
            this.notifyAction = notifyAction;
            this.roomViewModelFactory = roomViewModelFactory;
            hasInit = false;
            roomViewModels = new Dictionary<string, RoomViewModel>();

            // Registration goes through the room list's Schedule rather than being made directly
            // on this thread.
            roomList.Schedule(()=>
            {
                this.roomList.AddWatcher(this);
            });
        }

        #region implementation of IOrderedWatcher<IStandardRoom>

        public void OrderedAdd(IStandardRoom room, uint index)
        {
            var roomId = room.Id;
            var roomViewModel = roomViewModelFactory(roomId);
            // A duplicate room id makes Dictionary.Add throw before anything is inserted, leaving
            // the new view model undisposed and out of the list.
            roomViewModels.Add(roomId, roomViewModel);

            if (hasInit)
            {
                // InsertItem raises an Add event for this item through OnCollectionChanged.
                InsertItem((int)index, roomViewModel);
            }
            else
            {
                // Writing to Items directly raises no event; the initial rooms are announced
                // together by the Reset in OrderedInitialised.
                Items.Insert((int)index, roomViewModel);
            }
        }

        public void OrderedMove(IStandardRoom room, uint from, uint to)
        {
            // Only the position changes; the dictionary is keyed by id, so it needs no update.
            MoveItem((int)from, (int)to);
        }

        public void OrderedRemove(IStandardRoom room, uint index)
        {
            var roomId = room.Id;
            // The item is taken out of the visible list before its view model is disposed.
            RemoveItem((int)index);
            roomViewModels[roomId].Dispose();
            roomViewModels.Remove(roomId);
        }

        public void OrderedOpen()
        {}
        public void OrderedClose()
        {}

        public void OrderedInitialised()
        {
            hasInit = true;
            // One Reset tells listeners to reread the whole list that was built silently.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            notifyAction.Invoke(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            notifyAction.Invoke(() => base.OnPropertyChanged(e));
        }


        #endregion

        #region Implementation of the IDisposable pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                roomList.Execute(() =>
                    {
                        roomList.RemoveWatcher(this);
                    });
                // Clear raises a Reset through the overridden OnCollectionChanged, so it too goes
                // through notifyAction.
                this.Clear();

                foreach(var roomViewModel in roomViewModels.Values)
                {
                    roomViewModel.Dispose();
                }
                roomViewModels.Clear();
            }
        }

        #endregion
    }
}
