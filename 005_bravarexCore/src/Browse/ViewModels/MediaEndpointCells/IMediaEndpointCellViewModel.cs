/*
 * Declares a bindable list cell for one media endpoint. It exposes the endpoint's id, text and
 * artwork, its availability and configuration flags, and commands to delete, configure and
 * authenticate.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.MediaEndpointCells
{

    public interface IMediaEndpointCellViewModel : IMvxNotifyPropertyChanged
    {
        string EndpointId { get; }

        string Title { get; }

        string Subtitle { get; }

        string Artwork { get; }

        bool IsAvailable { get; }

        bool IsConfigured { get; }

        bool HideLogoutAction { get; }

        bool RequiresAuthentication { get; }

        IMvxCommand CommandDelete { get; }

        IMvxCommand CommandConfigure { get; }

        IMvxCommand CommandAuthenticate { get; }

        /// <summary>
        /// Editing mode is pushed in by a method call rather than bound as a property.
        /// </summary>
        void SetEditing(bool editing);
    }

}
