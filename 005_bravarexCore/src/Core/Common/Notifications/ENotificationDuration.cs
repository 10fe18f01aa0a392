/*
 * Named notification durations: Default is 5, and the longer values are multiples of it.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationDuration
    {
        Short = 3,
        Default = 5,
        /// <summary>
        /// Derived from Default: Extended is 5 × 2 = 10, Long is 5 × 3 = 15 and Indefinite is 5 ×
        /// 200 = 1000.
        /// </summary>
        Extended = ENotificationDuration.Default * 2,
        Long = ENotificationDuration.Default * 3,
        Indefinite = ENotificationDuration.Default * 200,
    }
}
