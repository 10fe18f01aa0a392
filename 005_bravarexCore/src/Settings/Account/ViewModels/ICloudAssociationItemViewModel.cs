/*
 * Describes one product row during cloud association. It carries the row's identity, product name,
 * room and image, and flags for command availability, the spinner, the cannot-associate message
 * and onboarding. It also holds the association command, its message text and the permitted
 * action.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public interface ICloudAssociationItemViewModel : IMvxViewModel, INotifyPropertyChanged
    {
        String Id { get; }
        String ProductName { get; }
        String Room { get; }
        String ImageUrl { get; }

        bool IsAssociationCommandAvailable { get; }
        bool IsSpinnerVisible { get; }
        bool IsCanNotAssociateMessageVisible { get; }
        bool IsActionAvailable { get; }
        bool IsOnboarding { get; }

        IMvxCommand AssociationCommand { get; }
        String AssociateMessageText { get; }

        ECloudAssociationItemAction PermittedAction { get; }
    }
}
