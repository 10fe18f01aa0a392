/*
 * Fragment that presents one in-app notification at a time: an icon, a localised message, an
 * optional close button and up to three custom option buttons. Show and Update record the
 * notification under a lock and hand a runnable to the main executor, which fills the views and
 * makes the root visible. Dismiss clears the current notification and hides the view on the main
 * thread. Clicks are handled under the same lock: the close and option buttons invoke the
 * notification's callbacks and then ask the notification manager to dismiss it, while a tap on the
 * root reports an interaction.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Core.Common.Notifications;
using Java.Lang;
using bravarex.Core.Presentation;
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Common
{
    /// <summary>
    /// Gives the fragment a fixed Java class name rather than a generated one.
    /// </summary>
    [Register("uk.co.peldevio.Peldevio.NotificationView")]
    class NotificationView : Fragment, View.IOnClickListener, INotificationPresenter
    {
        private readonly ILocalisedTextProvider textProvider;

        private Button? button1;
        private Button? button2;
        private Button? button3;
        private ImageView? icon;
        private TextView? textLabel;
        private View? buttonContainer;
        private ImageButton? closeButton;
        /// <summary>
        /// Guards currentNotification, which Show and Dismiss write and which the click and update
        /// code read.
        /// </summary>
        private object notificationLock;
        private INotification? currentNotification;
        /// <summary>
        /// Created once and reused by every Show, so each post runs the same update method.
        /// </summary>
        private Runnable updateRunnable;

        public NotificationView()
		{
            notificationLock = new object();
            updateRunnable = new Runnable(UpdateViewWithCurrentNotification);
            // Resolved from the MvvmCross container during construction, so the text provider must
            // already be registered when the fragment is created.
            textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.PeldevioNotification, container, false);
			
			icon = view.FindViewById<ImageView>(Resource.Id.NotificationIcon);
			textLabel = view.FindViewById<TextView>(Resource.Id.NotificationText);

            closeButton = view.FindViewById<ImageButton>(Resource.Id.NotificationClose);
            buttonContainer = view.FindViewById(Resource.Id.NotificationOptionButtonContainer);
            button1 = view.FindViewById<Button>(Resource.Id.NotificationOptionButton1);
            button2 = view.FindViewById<Button>(Resource.Id.NotificationOptionButton2);
            button3 = view.FindViewById<Button>(Resource.Id.NotificationOptionButton3);

            view.SetOnClickListener(this);
            closeButton!.SetOnClickListener(this);
            button1!.SetOnClickListener(this);
            button2!.SetOnClickListener(this);
            button3!.SetOnClickListener(this);

            // The root starts invisible and is shown only after UpdateViewWithCurrentNotification
            // has filled it.
            view.Visibility = ViewStates.Invisible;

            return view;
		}

        /// <summary>
        /// Every click is ignored while there is no current notification.
        /// </summary>
        public void OnClick(View? v)
        {
            INotificationManager notificationManager = Mvx.IoCProvider.Resolve<INotificationManager>();

            lock (notificationLock)
            {
                if (currentNotification == null)
                {
                    return;
                }

                if (v!.Id == Resource.Id.NotificationClose)
                {
                    currentNotification.OnCancelled?.Invoke(currentNotification);
                    notificationManager.DismissNotification(currentNotification.Id);
                }
                else if (v!.Id == Resource.Id.NotificationOptionButton1)
                {
                    // Each option button maps to the custom button at the same index. If the list
                    // is shorter, no handler runs but the notification is still dismissed.
                    NotificationButtonInfo? buttonInfo =
                        currentNotification.CustomButtons.Count > 0 ? currentNotification.CustomButtons[0] : null;

                    buttonInfo?.InvocationHandler?.Invoke();
                    notificationManager.DismissNotification(currentNotification.Id);
                }
                else if (v!.Id == Resource.Id.NotificationOptionButton2)
                {
                    NotificationButtonInfo? buttonInfo = 
                        currentNotification.CustomButtons.Count > 1 ? currentNotification.CustomButtons[1] : null;

                    buttonInfo?.InvocationHandler?.Invoke();
                    notificationManager.DismissNotification(currentNotification.Id);
                }
                else if (v!.Id == Resource.Id.NotificationOptionButton3)
                {
                    NotificationButtonInfo? buttonInfo =
                        currentNotification.CustomButtons.Count > 2 ? currentNotification.CustomButtons[2] : null;

                    buttonInfo?.InvocationHandler?.Invoke();
                    notificationManager.DismissNotification(currentNotification.Id);
                }
                else if (v == View)
                {
                    // Only a tap on the root reaches here, and the root is clickable only when the
                    // notification has the Interactable option. The notification is not dismissed.
                    currentNotification.OnInteraction?.Invoke(currentNotification);
                }
            }
        }

        /// <summary>
        /// Runs through updateRunnable. If the notification was cleared before it ran, or the
        /// fragment has no context, it dismisses instead of showing.
        /// </summary>
        private void UpdateViewWithCurrentNotification()
        {
            lock (notificationLock)
            {
                Android.Content.Context? ctx = Context;
                INotification? notification = currentNotification;

                if (notification == null || ctx == null)
                {
                    Dismiss(null);
                    return;
                }

                // Options is a flag set; this bitwise test checks for the Interactable flag.
                bool isClickable = ((notification.Options & ENotificationOptions.Interactable) > 0);
                View!.Clickable = isClickable;

                if (icon != null)
                {
                    icon.SetImageDrawable(GetIconImage(ctx, notification));
                    icon.ImageTintList = GetIconTintList(ctx, notification);
                }

                if (textLabel != null)
                {
                    // The message serves both as the lookup key and as the fallback text for the
                    // text provider.
                    textLabel.Text = textProvider.Text(notification.Message, notification.Message);
                }

                if (closeButton != null)
                {
                    closeButton.Visibility =
                        ((notification.Options & ENotificationOptions.Cancellable) > 0) ? ViewStates.Visible : ViewStates.Gone;
                }

                bool hasCustomButtons = notification.CustomButtons.Count > 0;

                // The layout has only three option buttons, so any further custom buttons have no
                // view to appear in.
                Do.DebugAssert(notification.CustomButtons.Count < 4, "We've only got space for 3 buttons!!");

                if (buttonContainer != null)
                {
                    buttonContainer.Visibility = hasCustomButtons ? ViewStates.Visible : ViewStates.Gone;
                }

                // Button 1 only receives its title. Buttons 2 and 3 also take their visibility
                // from the count: with two custom buttons, button 2 is shown and button 3 is
                // hidden.
                if (hasCustomButtons)
                {
                    if (button1 != null)
                    {
                        button1.Text = notification.CustomButtons[0].Title;
                    }

                    bool hasButton2 = notification.CustomButtons.Count > 1;
                    string button2Title = hasButton2 ? notification.CustomButtons[1].Title : string.Empty;
                    
                    if (button2 != null)
                    {
                        button2.Text = button2Title; 
                        button2.Visibility = hasButton2 ? ViewStates.Visible : ViewStates.Gone;
                    }

                    bool hasButton3 = notification.CustomButtons.Count > 2;
                    string button3Title = hasButton3 ? notification.CustomButtons[2].Title : string.Empty;

                    if (button3 != null)
                    {
                        button3.Text = button3Title;
                        button3.Visibility = hasButton3 ? ViewStates.Visible : ViewStates.Gone;
                    }
                }

                View!.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// An icon value outside the four handled cases gives null, which clears the image.
        /// </summary>
        private static Drawable? GetIconImage(Android.Content.Context ctx, INotification notification)
        {
            Drawable? image = null;

            switch (notification.Icon)
            {
                case ENotificationIcon.Info:
                    image = ctx.GetDrawable(Android.Resource.Drawable.IcDialogInfo);
                    break;

                case ENotificationIcon.Update:
                    image = ctx.GetDrawable(Android.Resource.Drawable.IcMenuUpload);
                    break;

                case ENotificationIcon.Error:
                    image = ctx.GetDrawable(Android.Resource.Drawable.StatNotifyError);
                    break;

                case ENotificationIcon.Warning:
                    image = ctx.GetDrawable(Android.Resource.Drawable.StatSysWarning);
                    break;
            }

            return image;
        }

        /// <summary>
        /// Info and Update share one tint. Any other icon value gets no tint list.
        /// </summary>
        private static Android.Content.Res.ColorStateList? GetIconTintList(Android.Content.Context ctx, INotification notification)
        {
            switch (notification.Icon)
            {
                case ENotificationIcon.Info:
                case ENotificationIcon.Update:
                    return AndroidX.Core.Content.ContextCompat.GetColorStateList(ctx, Resource.Color.peldevio_blue); 

                case ENotificationIcon.Error:
                    return AndroidX.Core.Content.ContextCompat.GetColorStateList(ctx, Resource.Color.peldevio_blue_dark);
                   
                case ENotificationIcon.Warning:
                    return AndroidX.Core.Content.ContextCompat.GetColorStateList(ctx, Resource.Color.column_1);
            }

            return null;
        }

        /// <summary>
        /// Ignores null, the notification already being shown, and calls made while the fragment
        /// has no context. Otherwise it records the notification and queues the view update on the
        /// main executor.
        /// </summary>
        public void Show(INotification? notification)
        {
            lock (notificationLock)
            {
                if (notification != null && 
                    currentNotification != notification &&
                    Context != null)
                {
                    currentNotification = notification;
                    AndroidX.Core.Content.ContextCompat.GetMainExecutor(Context).Execute(updateRunnable);
                }
            }
        }

        /// <summary>
        /// The old notification is not used; the new one replaces it through Show.
        /// </summary>
        public void Update(INotification? oldNotification, INotification? newNotification)
        {
            Show(newNotification);
        }

        /// <summary>
        /// The argument is ignored, and whatever notification is current gets cleared.
        /// </summary>
        public void Dismiss(INotification? notification)
        {
            lock (notificationLock)
            {
                currentNotification = null;
            }
            // Hiding is done on the main thread, since Dismiss may be called from any thread.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                HideView();
            }
            else
            {
                new Handler(Looper.MainLooper!).Post(HideView);
            }
        }

        private void HideView()
        {
            // no point updating the UI if there's no view
            if (View != null)
            {
                View.Visibility = ViewStates.Invisible;
            }
        }

        public void ShowCachedStartupNotifications()
        {
            // On the Android platform, we don't allow notifications to get cached,
            // so we have nothing to do here
        }
    }
}
