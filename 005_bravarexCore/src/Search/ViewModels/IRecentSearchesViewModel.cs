/*
 * Describes a bindable recent-searches list, with commands to select or remove entries; property
 * changes are raised through INotifyPropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using MvvmCross.Commands;

namespace bravarex.Core.Search.ViewModels
{
    public interface IRecentSearchesViewModel : INotifyPropertyChanged
    {
        IMvxCommand RemoveSearchesCommand { get; }

        IMvxCommand SelectSearchCommand { get; }

        ObservableCollection<IRecentSearchViewModel> Searches { get; }
        bool HasSearches { get; }
    }
}
