/*
 * Unknown is first and so the value of an unset state.
 */
namespace bravarex.Core.House.ViewModels
{
    public enum ERoomActionsViewModelState
    {
        Unknown,
        Loading,
        ActionsAvailable,
        Error
    }
}
