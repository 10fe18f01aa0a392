/*
 * Redux-style middleware that inspects each dispatched action. When the action is a
 * SelectedRoomInfo, it first pushes that action's metadata into the updatable now-playing manager,
 * then passes the action on unchanged.
 */
using MvvmCross;
using bravarex.Core.Browse.Store;
using System.Reactive;
using System;

namespace bravarex.Core.NowPlaying.Store
{
    class NowPlayingMiddleware
    {
        private readonly IUpdatableNowPlayingManager nowPlayingManager;

        public NowPlayingMiddleware(
            IUpdatableNowPlayingManager nowPlayingManager
        )
        {
            this.nowPlayingManager = nowPlayingManager;
        }

        public Func<Redux.Dispatcher, Redux.Dispatcher> Dispatch(
            Redux.IStore<AppState> store
        ) => (next) => (action) =>
            {
                switch (action)
                {
                    case bravarex.Core.SelectedRoom.Store.SelectedRoomInfo act:
                        UpdateMetadata(act);
                        break;
                };

                // Forwarding comes after the metadata update, so the manager already holds the new
                // metadata when next handles the action.
                return next(action);
            };

        private void UpdateMetadata(bravarex.Core.SelectedRoom.Store.SelectedRoomInfo action)
        {
            nowPlayingManager.UpdateMetadata(action.Metadata);
        }
    }
}
