/*
 * Shows, replaces or dismisses notifications; dismissal uses the notification's Id alone.
 */
namespace Core.Common.Notifications
{
    public interface INotificationManager
    {
        void ShowNotification(INotification notification);
        void UpdateNotification(INotification updatedNotification);
        void DismissNotification(uint notificationId);
    }
}
