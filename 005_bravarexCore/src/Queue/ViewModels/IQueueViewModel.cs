/*
 * Describes the queue screen model: queue items with the playing index as both value and
 * observable, shuffle and repeat, edit mode, a multi-select layer for delete, favourite and
 * playlist actions, and follow mode. Follow mode can be activated after a delay taken from
 * EFollowModeActivationDelay and a pending activation cancelled, while FollowMode is also directly
 * settable. ViewModelState sums up the screen as one EQueueViewModelState value.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Queue.ViewModels.Helpers;
using MvvmCross.Commands;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static bravarex.Core.Queue.ViewModels.IQueueViewModel;

namespace bravarex.Core.Queue.ViewModels
{
    public enum EFollowModeActivationDelay
    {
        /// <summary>
        /// None is 0; AfterScroll's value is twice AfterEditOrAction's.
        /// </summary>
        None = 0,
        AfterEditOrAction = 5000,
        AfterScroll = 10000
    }

    public enum EQueueViewModelState
    {
        Unavailable,
        Waiting,
        Empty,
        Contents,
        EditMode,
        Error
    }

    public interface IQueueViewModel : IBravarexViewModel, ISelectionViewModel<IQueueItem>
    {
        IMvxCommand CommandReportIssue { get; }

        /// <summary>
        /// Item commands differ in argument: deleting takes a queue item, while playing and showing
        /// actions take a preset.
        /// </summary>
        IMvxCommand<IQueueItem> CommandDeleteItem { get; }

        IMvxCommand<IMediaPreset> CommandPlayPreset { get; }

        IMvxCommand<IMediaPreset> CommandShowActions { get; }

        IMvxCommand CommandToggleShuffle { get; }

        IMvxCommand CommandToggleRepeat { get; }

        IMvxCommand CommandToggleFollowMode { get; }

        ObservableCollection<IQueueItem> QueueItems { get; }

        IObservable<int> ObservableCurrentlyPlayingItemIndex { get; }

        int CurrentlyPlayingItemIndex { get; }

        int QueueItemCount { get; }

        bool Repeat { get; }

        bool Shuffle { get; }

        string QueueInfoText { get; }

        IMvxCommand<ReorderMap> CommandReorder { get; }

        #region Queue Selection

        // Extension of ISelectionViewModel with FavouriteActionEnabled

        bool AllSelected { get; }

        IMvxCommand CommandDeselectAllQueueItems { get; }

        IMvxCommand<IQueueItem> CommandDeselectQueueItem { get; }

        IMvxCommand CommandSelectAllQueueItems { get; }

        IMvxCommand<IQueueItem> CommandSelectQueueItem { get; }

        int SelectedCount { get; }

        IEnumerable<IQueueItem> SelectedItems { get; }

        IMvxCommand CommandDelete { get; }

        IMvxCommand CommandFavourite { get; }

        IMvxCommand CommandUnFavourite { get; }

        bool FavouriteActionEnabled { get; }
        
        bool ShowUnFavouriteAction { get; }

        /// <summary>
        /// Counts of selected presets that can be favourited or unfavourited, kept apart from
        /// SelectedCount.
        /// </summary>
        int FavouritableSelectedPresetsCount { get; }

        int UnfavouritableSelectedPresetsCount { get; }

        IMvxCommand CommandAddToKloudPlaylists { get; }

        #endregion Queue Selection

        bool Available { get; }

        IMvxCommand<bool> CommandSetEditMode { get; }
        
        bool EditMode { get; }

        /// <summary>
        /// Returns a Task, so callers can await the delayed activation;
        /// CancelCurrentFollowModeActivation targets one still pending.
        /// </summary>
        Task ActivateFollowMode(EFollowModeActivationDelay delay);

        void CancelCurrentFollowModeActivation();

        bool FollowMode { get; set; }
        string ErrorMessageText { get; }
        EQueueViewModelState ViewModelState { get; }
    }
}
