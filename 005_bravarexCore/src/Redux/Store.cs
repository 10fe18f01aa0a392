using System.Reactive.Subjects;

namespace Redux
{
    /// <summary>
    /// The store: a dispatch runs the middlewares in list order, then the reducer, then tells the listeners.
    /// Subscribers to the store itself get the current state at once and every state after it.
    /// </summary>
    public class Store<TState> : IStore<TState>
    {
        private readonly object syncRoot = new object();
        private readonly Reducer<TState> reducer;
        private readonly Dispatcher dispatcher;
        private readonly BehaviorSubject<TState> stateSubject;
        private readonly Subject<IAction> actionSubject = new Subject<IAction>();
        private readonly Subject<StateChangedEventArgs<TState>> stateChangedSubject = new Subject<StateChangedEventArgs<TState>>();
        private TState lastState;

        public Store(Reducer<TState> reducer, TState initialState = default, params Middleware<TState>[] middlewares)
        {
            this.reducer = reducer;
            lastState = initialState;
            stateSubject = new BehaviorSubject<TState>(initialState);
            Dispatcher next = InnerDispatch;
            for (int i = middlewares.Length - 1; i >= 0; i--)
            {
                next = middlewares[i](this)(next);
            }
            dispatcher = next;
        }

        public event Action<IAction> ActionDispatched;
        public event Action<StateChangedEventArgs<TState>> StateChanged;

        public IObservable<IAction> WhenActionDispatched => actionSubject;
        public IObservable<StateChangedEventArgs<TState>> WhenStateChanged => stateChangedSubject;

        public IAction Dispatch(IAction action) => dispatcher(action);

        public TState GetState()
        {
            lock (syncRoot)
            {
                return lastState;
            }
        }

        public IDisposable Subscribe(IObserver<TState> observer) => stateSubject.Subscribe(observer);

        // Dispatches come from several threads; the listeners get one state at a time, in the order of the states,
        // so none sees an older state after a newer one (a view model left with a stale state, a navigation dropped).
        private readonly object notifyRoot = new object();

        private IAction InnerDispatch(IAction action)
        {
            lock (notifyRoot)
            {
                TState state;
                lock (syncRoot)
                {
                    state = lastState = reducer(lastState, action);
                }
                ActionDispatched?.Invoke(action);
                actionSubject.OnNext(action);
                var args = new StateChangedEventArgs<TState>(action, state);
                StateChanged?.Invoke(args);
                stateChangedSubject.OnNext(args);
                stateSubject.OnNext(state);
                return action;
            }
        }
    }
}
