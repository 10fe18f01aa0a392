/*
 * Icon choices a notification can show, matching the priorities plus Update.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationIcon
    {
        Info,
        Update,
        Warning,
        Error
    }
}
