/*
 * Holds one current state and passes the new state and its message to a callback whenever
 * MoveToState changes it. With raiseChangedOnEqual set, it passes them on every call.
 */
using System;

namespace bravarex.Core.Common.ViewModels
{
    internal class ViewModelStateComponent<TViewModelState> : IViewModelStateComponent<TViewModelState>
        where TViewModelState : IComparable
    {
        private readonly Action<TViewModelState, string> didMoveToStateCallback;

        private TViewModelState currentState;

        public ViewModelStateComponent(TViewModelState initialState, Action<TViewModelState, string> didMoveToStateCallback)
        {
            this.didMoveToStateCallback = didMoveToStateCallback;
            
            // The callback fires here, during construction, only if initialState differs from the
            // type's default value.
            CurrentState = initialState;
        }

        public TViewModelState CurrentState
        {
            get => currentState;
            private set
            {
                // Uses CompareTo, so moving to an equal state sends no notification.
                var changed = currentState.CompareTo(value) != 0;
                if (!changed)
                {
                    return;
                }
                
                currentState = value;
                DidMoveToState(value);
            }
        }

        public string StateMessage { get; private set; }

        public void MoveToState(TViewModelState newState, string stateMessage=null, bool raiseChangedOnEqual=false)
        {
            // The message is stored before the state changes so the callback receives it. It is
            // replaced even when the state stays the same.
            StateMessage = stateMessage;
            CurrentState = newState;

            if (raiseChangedOnEqual)
            {
                DidMoveToState(CurrentState);
            }
        }

        #region Helpers
        private void DidMoveToState(TViewModelState newState) => didMoveToStateCallback?.Invoke(newState, StateMessage);
        #endregion Helpers
    }
}
