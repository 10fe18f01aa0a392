/*
 * Base contract for every screen view model: the page title and subtitle, the current room name,
 * the source handler and route segment, and the navigation service. It also provides commands for
 * going back, opening the rooms tab and the physical volume buttons. It raises property changes
 * and is disposable.
 */
using bravarex.Core.Navigation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;

namespace bravarex.Core.Common.ViewModels
{

    public interface IBravarexViewModel : IMvxViewModel, INotifyPropertyChanged, IDisposable
    {
        string PageTitle { get; }

        string PageSubtitle { get; }

        string CurrentRoomName { get; }

        /// <summary>
        /// SourceHandler and RouteSegment come from IBravarexViewModelParams when the screen is
        /// opened.
        /// </summary>
        string SourceHandler { get; }

        string RouteSegment { get; }

        INavigationService NavigationService { get; }

        IMvxCommand CommandNavigateBack { get; }

        IMvxCommand CommandOpenRoomsTab { get; }

        IMvxCommand CommandPhysicalVolumeUpPressed { get; }

        IMvxCommand CommandPhysicalVolumeDownPressed { get; }
    }

}
