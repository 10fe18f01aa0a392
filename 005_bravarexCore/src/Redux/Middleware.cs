using System;

namespace Redux
{
    /// <summary>
    /// Redux middleware: given the store, it returns a function that wraps the next dispatcher in a
    /// new one.
    /// </summary>
    public delegate Func<Dispatcher, Dispatcher> Middleware<TState>(IStore<TState> store);
}
