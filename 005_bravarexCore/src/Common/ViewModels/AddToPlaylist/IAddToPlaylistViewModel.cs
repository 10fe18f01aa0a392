/*
 * Declares the add-to-playlist screen and one panel per service. The screen exposes the item being
 * added, the service details and their panels, a status text, and the previous and current
 * collection states as a named tuple. Each panel carries header, message and button text for its
 * error, login and create-new states, plus the existing playlists. Its commands show the login
 * page, toggle the create form, refresh the list, add the item to a chosen playlist, or create a
 * new playlist.
 */
using MvvmCross.Commands;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Core.Common.ViewModels.AddToPlaylist
{
    public interface IAddToPlaylistViewModel : IBravarexViewModel
    {
        IMediaMetadata ItemToAdd { get; }

        IReadOnlyList<AvailableService> ServiceDetails { get; }

        IReadOnlyList<IServiceViewModel> ServiceViewModels { get; }

        string StateText { get; }

        (EAddToPlaylistCollectionState LastState, EAddToPlaylistCollectionState CurrentState) CollectionState { get; }

        IMvxCommand CommandCloseActions { get; }
    }

    public interface IServiceViewModel : INotifyPropertyChanged
    {
        EServiceViewModelState ViewModelState { get; }

        string ServiceId { get; }

        // Error State
        string ErrorHeaderText { get;}

        string ErrorMessageText { get; }

        // Need Login State
        string NeedsLoginHeaderText { get; }

        string NeedsLoginMessageText { get; }

        string NeedsLoginButtonText { get; }

        IMvxCommand CommandShowLoginPage { get; }
        
        // Show Playlist selection
        IReadOnlyList<IMediaDatum> ExistingPlaylists { get; }

        // Show new playlist form
        string CreateNewHeaderText { get; }

        string CreateNewNameMessageText { get; }

        string CreateNewDescriptionMessageText { get; }

        IMvxCommand CommandShowCreateNewForm { get; }

        IMvxCommand CommandHideCreateNewForm { get; }

        IMvxCommand CommandRefreshPlaylistList { get; }

        IMvxCommand<IMediaDatum> CommandAddToPlaylist { get; }

        /// <summary>
        /// Takes the name and the description together as one tuple argument.
        /// </summary>
        IMvxCommand<(string playlistName, string playlistDescription)> CommandCreateNewPlaylist { get; }

        // ShowDescriptionTextView
        bool ShowDescriptionTextView { get;  }
    }
}
