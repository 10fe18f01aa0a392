/*
 * Creates notifications with a fluent builder and carries their later progress changes back to the
 * app. Build freezes the builder's values into a private Notification with a fresh id.
 * UpdateProgress on that notification raises its revision and dispatches UpdateNotification
 * through the store taken from the getter, and NotificationMiddleware catches that action and
 * hands the notification to the notification manager. The setters may be called in any order
 * before Build, and each returns the same builder, so calls chain.
 */
using Redux;

namespace Core.Common.Notifications
{
    /// <summary>
    /// A button shown on a notification; the view runs InvocationHandler and dismisses the notification.
    /// </summary>
    public class NotificationButtonInfo
    {
        public string Title { get; set; }
        public Action InvocationHandler { get; set; }
    }

    /// <summary>
    /// Builds a notification: message, how long it shows (seconds), priority (which also picks the default icon),
    /// options, buttons and callbacks. The store getter lets the notification report its progress updates.
    /// </summary>
    public class NotificationBuilder
    {
        /// <summary>
        /// Shared by all builders; Interlocked.Increment gives concurrent Build calls distinct ids,
        /// the first being 1.
        /// </summary>
        private static int lastId;

        private readonly object sender;
        private readonly string text;
        private readonly ENotificationDuration duration;
        private readonly Func<IStore> storeGetter;
        private readonly ENotificationPriority priority;
        private readonly ENotificationOptions options;
        /// <summary>
        /// Filled only by AddCustomButtons, which appends, so repeated calls add to the buttons
        /// given earlier.
        /// </summary>
        private readonly List<NotificationButtonInfo> buttons = new List<NotificationButtonInfo>();
        private ENotificationIcon? icon;
        private Action<INotification> onInteraction;
        /// <summary>
        /// Zero unless SetInitialProgressPercentage is called; no range is checked here.
        /// </summary>
        private int progressPercentage;

        public NotificationBuilder(object sender, string text, Func<IStore> storeGetter,
            ENotificationPriority priority = ENotificationPriority.Info, ENotificationOptions options = ENotificationOptions.None)
            : this(sender, text, ENotificationDuration.Default, storeGetter, priority, options)
        {
        }

        public NotificationBuilder(object sender, string text, ENotificationDuration duration, Func<IStore> storeGetter,
            ENotificationPriority priority = ENotificationPriority.Info, ENotificationOptions options = ENotificationOptions.None)
        {
            this.sender = sender;
            this.text = text;
            this.duration = duration;
            this.storeGetter = storeGetter;
            this.priority = priority;
            this.options = options;
        }

        public NotificationBuilder SetInteractionAction(Action<INotification> action)
        {
            onInteraction = action;
            return this;
        }

        public NotificationBuilder SetIcon(ENotificationIcon notificationIcon)
        {
            icon = notificationIcon;
            return this;
        }

        public NotificationBuilder SetInitialProgressPercentage(int percentage)
        {
            progressPercentage = percentage;
            return this;
        }

        public NotificationBuilder AddCustomButtons(IEnumerable<NotificationButtonInfo> customButtons)
        {
            buttons.AddRange(customButtons);
            return this;
        }

        public INotification Build()
        {
            // An icon set with SetIcon wins over this one. For example, an Error notification
            // without SetIcon gets the Error icon, and any priority other than Warning or Error
            // gets Info.
            var defaultIcon = priority switch
            {
                ENotificationPriority.Warning => ENotificationIcon.Warning,
                ENotificationPriority.Error => ENotificationIcon.Error,
                _ => ENotificationIcon.Info,
            };
            // The numeric value of duration is read as seconds. buttons.ToList() gives each
            // notification its own list, so buttons added to the builder after Build do not reach
            // notifications already built. Calling Build twice yields two notifications with
            // different ids.
            return new Notification((uint)Interlocked.Increment(ref lastId), sender, TimeSpan.FromSeconds((int)duration), icon ?? defaultIcon,
                text, priority, options, buttons.ToList(), progressPercentage, onInteraction, storeGetter);
        }

        private class Notification : INotification
        {
            private readonly Func<IStore> storeGetter;

            public Notification(uint id, object publisher, TimeSpan expiry, ENotificationIcon icon, string message, ENotificationPriority priority,
                ENotificationOptions options, IList<NotificationButtonInfo> customButtons, int progressPercentage,
                Action<INotification> onInteraction, Func<IStore> storeGetter)
            {
                Id = id;
                Publisher = publisher;
                Expiry = expiry;
                // Taken when Build runs, in local time.
                Published = DateTime.Now;
                Icon = icon;
                Message = message;
                Priority = priority;
                Options = options;
                CustomButtons = customButtons;
                ProgressPercentage = progressPercentage;
                OnInteraction = onInteraction;
                this.storeGetter = storeGetter;
            }

            public uint Id { get; }
            /// <summary>
            /// Starts at 0 and rises by one on each UpdateProgress call.
            /// </summary>
            public int Revision { get; private set; }
            public object Publisher { get; }
            public TimeSpan Expiry { get; }
            public DateTime Published { get; }
            public ENotificationIcon Icon { get; }
            public string Message { get; private set; }
            public ENotificationPriority Priority { get; }
            public ENotificationOptions Options { get; }
            /// <summary>
            /// Notifications built here never supply an expiry or cancel callback; both are always
            /// null.
            /// </summary>
            public Action<INotification> OnExpired => null;
            public IList<NotificationButtonInfo> CustomButtons { get; }
            public int ProgressPercentage { get; private set; }
            public Action<INotification> OnInteraction { get; }
            public Action<INotification> OnCancelled => null;

            /// <summary>
            /// Keeps the current message and changes only the percentage.
            /// </summary>
            public void UpdateProgress(int newPercentage) => UpdateProgress(newPercentage, Message);

            /// <summary>
            /// Each update is a new revision, passed on through the store to the notification manager.
            /// </summary>
            public void UpdateProgress(int newPercentage, string newMessage)
            {
                ProgressPercentage = newPercentage;
                Message = newMessage;
                Revision++;
                // If the getter is null or returns null, the new values and revision still apply,
                // but nothing is dispatched, so the notification manager is not told.
                storeGetter?.Invoke()?.Dispatch(new UpdateNotification(this));
            }
        }
    }

    /// <summary>
    /// A shown notification changed; the notification middleware hands it to the notification manager.
    /// </summary>
    public class UpdateNotification : IAction
    {
        public UpdateNotification(INotification notification)
        {
            Notification = notification;
        }

        public INotification Notification { get; }
    }

    /// <summary>
    /// Passes notification updates from the store to the notification manager; other actions go on unchanged.
    /// </summary>
    public class NotificationMiddleware<TState>
    {
        private readonly INotificationManager notificationManager;

        public NotificationMiddleware(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        /// <summary>
        /// Follows the Redux middleware shape, wrapping the next dispatcher; the store argument is
        /// not used.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<TState> store)
        {
            return next => action =>
            {
                if (action is UpdateNotification update)
                {
                    notificationManager.UpdateNotification(update.Notification);
                    // The update is handled here and returned without calling next, so reducers
                    // and later middleware never see UpdateNotification.
                    return action;
                }
                return next(action);
            };
        }
    }
}
