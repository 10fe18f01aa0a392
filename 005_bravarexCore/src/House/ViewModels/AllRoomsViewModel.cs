using Core.Common.Notifications;

using bravarex.Core.House.Store;

using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross;


namespace bravarex.Core.House.ViewModels
{
    public class AllRoomsViewModel : HouseViewModel, IAllRoomsViewModel
    {
        public AllRoomsViewModel()
        {
            // The standby action goes to the store first, and the notice then reports the request;
            // it does not wait for the rooms to confirm.
            CommandAllRoomsStandby = new MvxCommand(() =>
            {
                store.Dispatch(new HouseSetStandby(value: true)); // Setting standby state to enable to affect all rooms.
                NotificationBuilder notificationBuilder = new NotificationBuilder(sender: this,
                    text: textProvider.Text("House.StandbyAll.Info", "Putting systems into standby"), // fallback message if locale string key not found.
                    storeGetter: () => { return store; },
                    priority: ENotificationPriority.Info,
                    options: ENotificationOptions.None);
                Mvx.IoCProvider.Resolve<INotificationManager>().ShowNotification(notificationBuilder.Build());
            });
            // The slider label and the notice use different locale keys but share the same
            // fallback text.
            AllRoomsStandbySliderText = textProvider.Text("House.StandbyAll.Title", "Putting systems into standby"); // fallback message if locale string key not found.
        }

        public IMvxCommand CommandAllRoomsStandby { get; }

        public string AllRoomsStandbySliderText { get; }
    }
}
