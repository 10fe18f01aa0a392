/*
 * A generic multi-selection contract with a selected-item count, a per-item check, and commands to
 * select, deselect and clear. The snapshot state enum is declared here too.
 */
using MvvmCross.Commands;
using System.ComponentModel;

namespace bravarex.Core.Common.ViewModels
{
    public interface ISelectionViewModel<TItem> : INotifyPropertyChanged
    {
        int NumberOfItemsSelected { get; }

        bool IsItemSelected(TItem item);


        IMvxCommand<TItem> CommandMultipleSelect { get; }

        IMvxCommand<TItem> CommandMultipleDeselect { get; }

        IMvxCommand CommandClearSelection { get; }
    }

    public enum ESnapshotViewModelState
    {
        Initial,
        Empty,
        Contents,
        Error,
    }
}
