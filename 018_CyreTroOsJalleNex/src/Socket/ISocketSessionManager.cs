/*
 * Internal contract that publishes session endpoint strings as an observable and accepts failure
 * and suspension notifications.
 */
using System;

namespace CyreTro.Os.JalleNex.Socket
{
    internal interface ISocketSessionManager
    {
        IObservable<string> SessionEndpoint { get; }

        void NotifyFailed();

        void SetSuspended(bool suspended);
    }
}
