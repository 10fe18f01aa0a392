/*
 * Redux middleware that turns browse actions into side effects. Favourite and unfavourite actions
 * are scheduled onto a watchable thread, update each item through the favourites manager and then
 * show one localised notification. Login, relogin and logout actions call the browse manager,
 * which is resolved from the MvvmCross container on every call. Intercepted actions stop here and
 * reach no later dispatcher. Any other action is forwarded to next after an optional extra
 * BrowseSetSearching dispatch.
 */
using MvvmCross;
using Redux;

using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using bravarex.Core.ValueConverters.MediaMetadata;
using meldaTo;
using StreamingService;
using System.Linq;

namespace bravarex.Core.Browse.Store
{
    class BrowseMiddleware
    {
        /// <summary>
        /// Resolved once when the type is first used, so the container must already hold an
        /// ILocalisedTextProvider by then.
        /// </summary>
        static readonly ILocalisedTextProvider textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

        private readonly Func<IStore<AppState>> storeFn;
        private readonly IWatchableThread thread;
        private readonly ILog log;
        private readonly global::Core.Common.Notifications.INotificationManager notificationManager;
        private readonly ITagManager tagManager;

        public BrowseMiddleware(IWatchableThread thread, ILog log, global::Core.Common.Notifications.INotificationManager notificationManager, Func<IStore<AppState>> storeFn)
        {
            this.storeFn = storeFn;
            this.thread = thread;
            this.log = log.With("Linn", "BrowseMiddleWare");
            this.notificationManager = notificationManager;
            // A fresh TagManager for each middleware instance. Its only use here is as an argument
            // to the title converter.
            this.tagManager = new TagManager();
        }

        /// <summary>
        /// Standard Redux middleware shape: store, then next dispatcher, then action. The six
        /// matched cases return the action without calling next. In the default case, a subnet or
        /// IP change first dispatches BrowseSetSearching(true) through the whole store pipeline and
        /// then forwards the original action.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next => action =>
			{
				switch(action)
				{
                    case MediaEndpointFavourite act:
                        Favourite(act);
                        return action;
                    case MediaEndpointUnfavourite act:
                        Unfavourite(act);
                        return action;
                    case StreamingServiceLoginSelectedRoom act:
                        LoginSelectedRoom(act);
                        return action;
                    case StreamingServiceLoginFullHouse act:
                        LoginFullHouse(act);
                        return action;
                    case StreamingServiceLogout act:
                        Logout(act);
                        return action;
                    case StreamingServiceReloginSelectedRoom act:
                        ReloginSelectedRoom(act);
                        return action;
                    default:
                        if (action is Settings.Store.SetCurrentSubnet || action is Settings.Store.SetCurrentIP)
                        {
                            store.Dispatch(new BrowseSetSearching(true));
                        }
                        return next(action);
				}
            };
        }

        private void Favourite(MediaEndpointFavourite action)
        {
            // Resolved on the dispatching thread before scheduling, so the scheduled work uses the
            // manager found at dispatch time.
            var favouritesManager = Mvx.IoCProvider.Resolve<IMediaEndpointFavouritesManager>();

            // The loop and the notification run when the watchable thread executes this work.
            // Dispatch returns the action before that happens.
            thread.Schedule(() =>
            {
                foreach (var metadata in action.Metadata)
                {
                    // The cast selects the IMediaDatum overload of SetFavourited. Other metadata
                    // uses the IMediaMetadata overload.
                    if (metadata is IMediaDatum)
                    {
                        favouritesManager.SetFavourited((IMediaDatum)metadata, true, action.Callback);
                    }
                    else
                    {
                        favouritesManager.SetFavourited(metadata, true, action.Callback);
                    }
                }
                // A single notification for the whole batch, shown after every item has been
                // passed to the manager.
                ShowFavouritedNotification(action.Metadata);
            });
        }

        private void ShowFavouritedNotification(IEnumerable<IMediaMetadata> items)
        {
            string message = null;
            // Exactly one item shows its converted title. Any other count, including zero, uses
            // the multiple message, so two items give "2 items favourited" from the fallback
            // format.
            if (items.Count() == 1)
            {
                var title = MediaMetadataTitleValueConverter.Convert(items.First(), tagManager);
                message = String.Format(textProvider.Text("Favourited.Single", "\"{0}\" favourited"), title);
            }
            else
            {
                message = String.Format(textProvider.Text("Favourited.Multiple", "{0} items favourited"), items.Count().ToString());
            }

            ShowNotification(message);
        }

        private void Unfavourite(MediaEndpointUnfavourite action)
        {
            // Mirrors Favourite with false as the flag, so any change to favouriting should be
            // applied here too.
            var favouritesManager = Mvx.IoCProvider.Resolve<IMediaEndpointFavouritesManager>();

            thread.Schedule(() =>
            {
                foreach (var metadata in action.Metadata)
                {
                    if (metadata is IMediaDatum)
                    {
                        favouritesManager.SetFavourited((IMediaDatum)metadata, false, action.Callback);
                    }
                    else
                    {
                        favouritesManager.SetFavourited(metadata, false, action.Callback);
                    }
                }

                ShowUnfavouritedNotification(action.Metadata);
            });
        }

        void ShowUnfavouritedNotification(IEnumerable<IMediaMetadata> items)
        {
            string message = null;

            // Same branching as the favourited message: only a count of one shows a title.
            if (items.Count() == 1)
            {
                var title = MediaMetadataTitleValueConverter.Convert(items.First(), tagManager);
                message = String.Format(textProvider.Text("Unfavourited.Single", "\"{0}\" unfavourited"), title);
            }
            else
            {
                message = String.Format(textProvider.Text("Unfavourited.Multiple", "{0} items unfavourited"), items.Count().ToString());
            }
            ShowNotification(message);
        }

        void ShowNotification(string message)
        {
            // The builder receives this middleware, the message and the store accessor, and the
            // manager shows the result.
            var builder = new global::Core.Common.Notifications.NotificationBuilder(this, message, storeFn);
            notificationManager.ShowNotification(builder.Build());
        }

        /// <summary>
        /// Being async void, the caller cannot observe failures, so the try block covers both
        /// resolving the manager and the awaited login and logs any exception.
        /// </summary>
        private async void LoginSelectedRoom(StreamingServiceLoginSelectedRoom action)
        {
            try
            {
                IBrowseManager browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();
                await browseManager.LoginSelectedRoom(action.StreamingServiceId, action.Username, action.Password);
            }
            catch (Exception e)
            {
                log.Write("LoginSelectedRoom", e);
            }
        }

        private async void ReloginSelectedRoom(StreamingServiceReloginSelectedRoom action)
        {
            try
            {
                IBrowseManager browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();
                await browseManager.ReloginSelectedRoom(action.ServiceId);
            }
            catch (Exception e)
            {
                log.Write("ReloginSelectedRoom", e);
            }
        }

        /// <summary>
        /// The manager is resolved before the try, so only exceptions from the awaited login calls
        /// are logged here.
        /// </summary>
        private async void LoginFullHouse(StreamingServiceLoginFullHouse action)
        {
            IBrowseManager browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();

            try
            {
                if (action.OverwriteLogins)
                {
                    await browseManager.LoginFullHouseOverwrite(action.StreamingServiceId, action.Username, action.Password);
                }
                else
                {
                    await browseManager.LoginFullHouse(action.StreamingServiceId, action.Username, action.Password);
                }
            }
            catch (Exception e)
            {
                log.Write("LoginFullHouse", e);
            }
        }

        /// <summary>
        /// Runs directly on the dispatching thread, with no scheduling and no exception handling.
        /// </summary>
        private void Logout(StreamingServiceLogout action)
        {
            IBrowseManager browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();
            browseManager.Logout(action.StreamingServiceId);
        }
    }
}
