/*
 * Source list for the view: read-only sources, a state that picks between the default, no-external
 * and all-invisible cases, a command to play one ISourceViewModel and a parameterless
 * CommandConfigureSources.
 */
using System.Collections.Generic;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Device.ViewModels.Sources
{
    public interface ISourceListViewModel : IMvxViewModel, IMvxNotifyPropertyChanged
    {
        ESourceListViewModelState ViewModelState { get; }

        IReadOnlyList<ISourceViewModel> Sources { get; }

        IMvxCommand CommandConfigureSources { get; }

        IMvxCommand<ISourceViewModel> CommandPlaySource { get; }
    }
}
