/*
 * Severity levels for notifications; AccountMiddleware and AccountReducer pass Info, Warning or
 * Error.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationPriority
    {
        Info,
        Warning,
        Error
    }
}
