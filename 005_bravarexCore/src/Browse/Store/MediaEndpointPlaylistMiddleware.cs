/*
 * Redux middleware that performs playlist operations on media endpoints and reports each outcome
 * as a notification. Dispatch wraps the next dispatcher. A recognised playlist action starts an
 * asynchronous call on the endpoint's playlist handler and is returned at once without being
 * passed to next, so reducers never receive it; any other action continues down the chain. The
 * handler comes from the playlist manager, looked up by the action's endpoint id. When the call's
 * task completes, a continuation picks the success or failure text and priority from the action
 * and shows it through the notification manager.
 */
using System;
using Core.Common.Notifications;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using StreamingService;

namespace bravarex.Core.Browse.Store
{
    class MediaEndpointPlaylistMiddleware
    {
        private readonly ILog log;
        private readonly Func<Redux.IStore<AppState>> storeFn;
        private readonly INotificationManager notificationManager;
        /// <summary>
        /// Resolved once from the MvvmCross IoC container in the constructor, so the manager must
        /// be registered before this middleware is created.
        /// </summary>
        private readonly IMediaEndpointPlaylistManager playlistManager;

        public MediaEndpointPlaylistMiddleware(ILog log, INotificationManager notificationManager, Func<Redux.IStore<AppState>> storeFn)
        {
            this.log = log;
            this.notificationManager = notificationManager;
            this.storeFn = storeFn;

            playlistManager = MvvmCross.Mvx.IoCProvider.Resolve<IMediaEndpointPlaylistManager>();
        }

        /// <summary>
        /// Returns the usual Redux middleware shape: a function from the next dispatcher to a new
        /// dispatcher.
        /// </summary>
        public Func<Redux.Dispatcher, Redux.Dispatcher> Dispatch(Redux.IStore<AppState> store)
        {
            return next => new Redux.Dispatcher(action =>
            {
                switch (action)
                {
                    case CreateEmptyAction createEmptyAction:
                    {
                        this.DoCreateEmpty(createEmptyAction);
                        // Returning the action without calling next stops it here, while the
                        // endpoint work carries on in the background after this returns.
                        return action;
                    }

                    case CreateWithItemsAction createWithItemsAction:
                    {
                        this.DoCreateWithItems(createWithItemsAction);
                        return action;
                    }

                    case ModifyAction modifyAction:
                    {
                        this.DoModify(modifyAction);
                        return action;
                    }

                    case ClearAction clearAction:
                    {
                        this.DoClear(clearAction);
                        return action;
                    }

                    case DeleteAction deleteAction:
                    {
                        this.DoDelete(deleteAction);
                        return action;
                    }

                    case AddToSingleAction addToSingleAction:
                    {
                        this.DoAddToSingle(addToSingleAction);
                        return action;
                    }

                    case RemoveAction removeAction:
                    {
                        this.DoRemove(removeAction);
                        return action;
                    }

                    case MoveAction moveAction:
                    {
                        this.DoMove(moveAction);
                        return action;
                    }

                    default:
                        // Anything that is not a handled playlist action passes on unchanged.
                        return next(action);
                }
            });
        }

        private void DoCreateEmpty(CreateEmptyAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.CreatePlaylist(action.CreationInformation));
        }

        private void DoCreateWithItems(CreateWithItemsAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.CreatePlaylist(action.CreationInformation, action.ItemsToAdd));
        }

        private void DoModify(ModifyAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.ModifyPlaylistMetadata(action.Container, action.ModificationInfo));
        }

        private void DoClear(ClearAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.ClearPlaylist(action.Container));
        }

        /// <summary>
        /// The handler's delete task yields a plain bool, so it cannot go through DoEndpointAction,
        /// which needs an IPlaylistResponse. A null handler skips the call, because
        /// FetchPlaylistHandlerFor has already shown the failure notice.
        /// </summary>
        private void DoDelete(DeleteAction action)
        {
            var handler = FetchPlaylistHandlerFor(action);
            handler?.DeletePlaylist(action.Container)
                        .ContinueWith(t =>
                        {
                            // IsFaulted and IsCanceled are checked first because reading Result on
                            // such a task would rethrow its exception. A completed task returning
                            // false also counts as failure.
                            if (t.IsFaulted || t.IsCanceled || !t.Result)
                            {
                                ShowNotification(action.FailureNotificationPriority, action.FailureNotificationText);
                            }
                            else
                            {
                                ShowNotification(action.SuccessNoificationPriority, action.SuccessNotificationText);
                            }      
                        });
            
        }

        private void DoAddToSingle(AddToSingleAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.AddItemsToPlaylist(action.Container, action.ItemsToAdd));
        }

        private void DoRemove(RemoveAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.RemoveItemsFromPlaylist(action.Container, action.ItemsToRemove));
        }

        private void DoMove(MoveAction action)
        {
            DoEndpointAction(action, endpoint => endpoint.MovePlaylistItems(action.Container, action.ItemsToMove, action.AfterIndex));
        }

        private void ShowNotification(ENotificationPriority priority, string message)
        {
            var notificationBuilder = new NotificationBuilder(this, message,
                storeFn,
                priority,
                ENotificationOptions.None);

            notificationManager.ShowNotification(notificationBuilder.Build());
        }

        /// <summary>
        /// Returns null for an endpoint id the manager has not registered, after logging it and
        /// showing the action's failure notification, so callers only need to skip their work on
        /// null.
        /// </summary>
        private IMediaEndpointPlaylists FetchPlaylistHandlerFor(MediaEndpointPlaylistAction action)
        {

            if (!playlistManager.IsRegistered(action.EndpointId))
            {
                log.With(nameof(MediaEndpointPlaylistMiddleware), "ShowNotification").Write("Endpoint with the id: {0} is not registerd for action {1}", action.EndpointId, action.GetType().Name);
                ShowNotification(action.FailureNotificationPriority, action.FailureNotificationText);
                return null;
            }

            return playlistManager.GetHandlerFor(action.EndpointId);
        }

        /// <summary>
        /// Shared path for the operations whose task returns an IPlaylistResponse: find the
        /// handler, start endpointAction, and when the task ends show the success text only if it
        /// ran to completion with Success true. The task is not awaited, so an exception inside it
        /// surfaces only as the failure notification.
        /// </summary>
        private void DoEndpointAction<TResponse>(MediaEndpointPlaylistAction action, Func<IMediaEndpointPlaylists,System.Threading.Tasks.Task<TResponse>> endpointAction)
            where TResponse : IPlaylistResponse
        {

            var handler = FetchPlaylistHandlerFor(action);
            if (handler != null)
            {
                endpointAction(handler)
                    .ContinueWith(t =>
                    {

                        bool failed = false;
                        if (t.IsFaulted || t.IsCanceled)
                        {
                            failed = true;
                        }
                        else 
                        {
                            failed = !t.Result.Success;
                        }

                        if(failed)
                        {
                            ShowNotification(action.FailureNotificationPriority, action.FailureNotificationText);
                        }
                        else
                        {
                            ShowNotification(action.SuccessNoificationPriority, action.SuccessNotificationText);
                        }
                    });
            }
            
        }

    
    }
}
