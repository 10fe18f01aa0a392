/*
 * Read-only view of a published notification. Id and Revision identify it, and the optional
 * callbacks fire on expiry, interaction or cancellation. Progress can be changed with or without a
 * new message. CustomButtons and the callbacks may be null.
 */
using System;
using System.Collections.Generic;

namespace Core.Common.Notifications
{
    public interface INotification
    {
        uint Id { get; }
        int Revision { get; }
        object Publisher { get; }
        TimeSpan Expiry { get; }
        DateTime Published { get; }
        ENotificationIcon Icon { get; }
        string Message { get; }
        ENotificationPriority Priority { get; }
        ENotificationOptions Options { get; }

        Action<INotification>? OnExpired { get; }

        IList<NotificationButtonInfo>? CustomButtons { get; }
        int ProgressPercentage { get; }
        void UpdateProgress(int newPercentage);
        void UpdateProgress(int newPercentage, string newMessage);
        Action<INotification>? OnInteraction { get; }
        Action<INotification>? OnCancelled { get; }
    }
}
