/*
 * Typed Redux store that reads state, observes state directly, and offers both events and
 * observables for actions and state changes.
 */
using System;

namespace Redux
{
    public interface IStore<TState> : IStore, IObservable<TState>
    {
        TState GetState();
        event Action<IAction> ActionDispatched;
        event Action<StateChangedEventArgs<TState>> StateChanged;
        IObservable<IAction> WhenActionDispatched { get; }
        IObservable<StateChangedEventArgs<TState>> WhenStateChanged { get; }
    }
}
