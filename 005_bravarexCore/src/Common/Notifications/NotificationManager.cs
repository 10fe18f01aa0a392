/*
 * Shows notifications one at a time. Each notification is cached by id with its own expiry timer,
 * but a timer is only started when its notification is presented. When that timer fires or the
 * notification is dismissed, the next cached notification is picked by highest priority, then
 * lowest id, and presented. Every change to the cache and the current notification happens under
 * one lock, and the timer callbacks come back in through DismissNotification. If no presenter can
 * be resolved, notifications still become current and expire.
 */
using Core.Common.Notifications;
using System;
using System.Collections.Generic;

using MvvmCross;
using meldaTo;
using bravarex.Core.Presentation;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Notifications
{
    internal class NotificationManager : INotificationManager, IDisposable
    {
        private readonly object                         lockObj;
        /// <summary>
        /// Maps each id to its notification and expiry timer, for both the presented notification
        /// and the ones still waiting.
        /// </summary>
        private readonly Dictionary<uint, Tuple<INotification, SafeTimer>> notificationCache;

        /// <summary>
        /// Null when nothing is presented; ShowNotification only presents a notification when this
        /// is null.
        /// </summary>
        private INotification                           currentlyPresentedNotification;

        public NotificationManager()
        {
            currentlyPresentedNotification  = null;
            lockObj                         = new object();
            notificationCache               = new Dictionary<uint, Tuple<INotification, SafeTimer>>();
        }

        // INotificationManager
        public void ShowNotification(INotification notification)
        {
            lock (lockObj)
            {
                // Present the notification if we haven't already and start a timer for its expiry time.
                bool isFirstNotification = currentlyPresentedNotification == null;

                SafeTimer t = new SafeTimer(() =>
                {
                    DismissNotification(notification.Id);
                });

                Tuple<INotification, SafeTimer> notificationContainer = new Tuple<INotification, SafeTimer>(notification, t);
                // Dictionary.Add throws ArgumentException for an id that is already cached, so an
                // id can only be shown again after it is dismissed; UpdateNotification changes a
                // cached one.
                notificationCache.Add(notification.Id, notificationContainer);

                // A notification added while another is shown stays queued with an unstarted
                // timer, which starts only when TryShowNextAvailableNotificationLocked picks it.
                if (isFirstNotification)
                {
                    INotificationPresenter presenter = GetNotificationPresenter();
                    presenter?.Show(notification);
                    currentlyPresentedNotification = notification;
                    
                    t.FireIn(notification.Expiry);
                }
            }
        }

        public void UpdateNotification(INotification updatedNotification)
        {
            lock (lockObj)
            {
                // An unknown id is shown as a new notification; the lock is re-entrant, so calling
                // ShowNotification while holding it is allowed.
                if (!notificationCache.ContainsKey(updatedNotification.Id))
                {
                    Mvx.IoCProvider.Resolve<ILog>().With("NotificationManager", "UpdateNotification").Write("Updating a notification that is no longer in the cache. Reverting back to showing it.");
                    ShowNotification(updatedNotification);
                    return;
                }

                // Kill timer as we're about to replace it.
                Tuple<INotification, SafeTimer> prevNotificationContainer = notificationCache[updatedNotification.Id];
                prevNotificationContainer.Item2.Cancel();
                prevNotificationContainer.Item2.Dispose();

                SafeTimer t = new SafeTimer(() =>
                {
                    DismissNotification(updatedNotification.Id);
                });

                Tuple<INotification, SafeTimer> notificationContainer = new Tuple<INotification, SafeTimer>(updatedNotification, t);
                notificationCache[updatedNotification.Id] = notificationContainer;

                // A queued notification only has its entry replaced; its new timer starts, with
                // the new expiry, once it is presented.
                if (currentlyPresentedNotification != null
                    && currentlyPresentedNotification.Id == updatedNotification.Id)
                {
                    GetNotificationPresenter()?.Update(prevNotificationContainer.Item1, updatedNotification);
                    t.FireIn(updatedNotification.Expiry);
                }
            }
        }

        /// <summary>
        /// Called directly and by each notification's expiry timer. Dismissing a queued
        /// notification just drops it; dismissing the presented one clears it and promotes the
        /// next.
        /// </summary>
        public void DismissNotification(uint notificationId)
        {
            lock (lockObj)
            {
                if (!notificationCache.ContainsKey(notificationId))
                {
                    Mvx.IoCProvider.Resolve<ILog>().With("NotificationManager", "DismissNotification").Write("Dismissing a notification that is no longer in the cache. Assuming it must have already been dismissed");
                    return;
                }

                Tuple<INotification, SafeTimer> notificationContainer = notificationCache[notificationId];
                notificationContainer.Item2.Cancel();
                notificationContainer.Item2.Dispose();
                notificationCache.Remove(notificationId);

                bool        wasCurNotification      = currentlyPresentedNotification != null && currentlyPresentedNotification.Id == notificationId;
                INotificationPresenter presenter    = GetNotificationPresenter();

                if (wasCurNotification && presenter != null)
                {
                    presenter.Dismiss(notificationContainer.Item1);
                }

                if (!wasCurNotification)
                {
                    return;
                }

                currentlyPresentedNotification = null;

                TryShowNextAvailableNotificationLocked(presenter);
            }
        }

        /// <summary>
        /// Returns null when resolution throws, so every caller checks for a missing presenter.
        /// </summary>
        private INotificationPresenter GetNotificationPresenter()
        {
            try
            {
                return Mvx.IoCProvider.Resolve<INotificationPresenter>();
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILog>()
                                    .With("NotificationManager", "GetNotificationPresenter")
                                    .Write("Failed to resolve notification presenter. Notification wont be shown.", e);

                return null;
            }
        }

        /// <summary>
        /// Must be called with lockObj held. Example: with cached (id 3, priority 1), (id 5,
        /// priority 1) and (id 7, priority 2), id 7 wins; without id 7, id 3 wins. The starting
        /// priority of -1 lets the first candidate win.
        /// </summary>
        private void TryShowNextAvailableNotificationLocked(INotificationPresenter presenter)
        {
            if (notificationCache.Count == 0)
            {
                // Empty, nothing to do
                return;
            }

            Tuple<INotification, SafeTimer> nextUp = null;

            bool shouldUpdateNextNotification;
            foreach (Tuple<INotification, SafeTimer> candidate in notificationCache.Values)
            {
                // prefer notifications that have the greater priority or the smaller id (ie first registered with manager)
                uint        curId   = nextUp?.Item1?.Id ?? uint.MaxValue;
                int         curP    = (int?)nextUp?.Item1?.Priority ?? -1;
                uint        candId  = candidate.Item1.Id;
                
                shouldUpdateNextNotification = ((int)candidate.Item1.Priority) > curP || (((int)candidate.Item1.Priority) == curP && candId < curId);

                if (shouldUpdateNextNotification)
                {
                    nextUp = candidate;
                }
            }

            if (nextUp != null)
            {
                if (presenter != null)
                {
                    presenter.Show(nextUp.Item1);
                }

                currentlyPresentedNotification = nextUp.Item1;

                nextUp.Item2.FireIn(nextUp.Item1.Expiry);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels and disposes every timer so that none fires after disposal, then empties the
        /// cache; the presented notification is not dismissed on the presenter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (KeyValuePair<uint, Tuple<INotification, SafeTimer>> kvp in notificationCache)
                {
                    SafeTimer t = kvp.Value.Item2;
                    t.Cancel();
                    t.Dispose();
                }
                notificationCache.Clear();
            }
        }
    }
}
