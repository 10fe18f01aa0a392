/*
 * The actions screen contract: a state, sections of actions, a command that executes a chosen
 * action, the snapshot source id, and a password field with a login command and an error message.
 */
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Common.ViewModels.Actions.Sections;
using MvvmCross.Commands;
using System.Collections.Generic;

namespace bravarex.Core.Common.ViewModels.Actions
{
    public interface IActionsViewModel : IBravarexViewModel
    {
        EActionsViewModelState ViewModelState { get; }

        IReadOnlyList<IActionsSectionViewModel> NewSections { get; }

        IMvxCommand<IUiAction> CommandExecuteAction { get; }

        string SnapshotSourceId { get; }

        string Password { get; set; }

        string ErrorMessage { get; }

        IMvxCommand CommandLogin { get; }
    }

}
