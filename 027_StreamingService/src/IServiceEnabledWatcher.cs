/*
 * Reports enabled state as an observable Boolean and offers an asynchronous Enable call.
 */
using System;
using System.Threading.Tasks;

namespace StreamingService
{
    internal interface IServiceEnabledWatcher
    {
        IObservable<Boolean> EnabledState { get; }
        Task Enable();
    }
}
