/*
 * Unavailable is the first member, so it is the value of an unassigned state field.
 */
namespace bravarex.Core.Common.ViewModels.PinsSelection
{
    public enum EPinsSelectionViewModelState
    {
        Unavailable,
        Loading,
        PinsAvailable,
        Error
    }
}
