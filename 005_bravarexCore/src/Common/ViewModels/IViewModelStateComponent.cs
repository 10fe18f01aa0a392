/*
 * Holds a current state and a message. MoveToState takes an optional message and a
 * raiseChangedOnEqual flag.
 */
namespace bravarex.Core.Common.ViewModels
{
    public interface IViewModelStateComponent<TViewModelState>
    {
        TViewModelState CurrentState { get; }

        string StateMessage { get; }

        void MoveToState(TViewModelState newState, string stateMessage = null, bool raiseChangedOnEqual = false);
    }
}
