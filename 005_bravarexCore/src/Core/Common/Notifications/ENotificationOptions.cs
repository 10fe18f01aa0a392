/*
 * Bit flags that can be combined on one notification.
 */
using System;

namespace Core.Common.Notifications
{
    /// <summary>
    /// Each value is a separate power of two, so for example Updatable | Cancellable gives 5.
    /// </summary>
    [Flags]
    public enum ENotificationOptions
    {
        None = 0,
        Updatable = 1,
        Interactable = 2,
        Cancellable = 4,
        ManualDismiss = 8
    }
}
