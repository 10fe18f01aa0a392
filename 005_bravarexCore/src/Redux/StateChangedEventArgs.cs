/*
 * Pairs a dispatched action with the state it produced, both set at construction and exposed
 * without public setters.
 */
using System;




namespace Redux
{
    public class StateChangedEventArgs<TState>
    {
        
        public StateChangedEventArgs(IAction action, TState resultingState)
        {
            this.Action = action;
            this.ResultingState = resultingState;
        }

        
        public IAction Action { get; private set; }

        
        public TState ResultingState { get; private set; }
    }
}
