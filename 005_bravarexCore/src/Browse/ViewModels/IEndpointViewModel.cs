/*
 * Central contract for endpoint content views. It merges the browse, list and match views, track,
 * snapshot and problem-solution interfaces, then adds state, playback and navigation commands,
 * sorting and filtering.
 */
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using CyreTro.Os.App;
using System.Reactive.Subjects;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Implementers satisfy every inherited interface, so one object can serve any of the three
    /// endpoint actions.
    /// </summary>
    public interface IEndpointViewModel : IEndpointBrowseViewModel, IEndpointListViewModel, IEndpointMatchViewModel, ITrackViewModel, ISnapshotViewModel<IMediaDatum>, IProblemSolutionsSupportingViewModel
    {
        bool HideHeader { get; }

        bool ShowSearchHeader { get; }

        string MediaEndpointId { get; }

        string ErrorMessageText { get; }

        string Hint { get; }

        EEndpointAction EndpointAction { get; }

        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name. Callers see
        /// different members depending on which interface type they hold.
        /// </summary>
        new EEndpointViewModelState EndpointViewModelState { get; }

        IProblemSolutionsViewModel ProblemSolutionsViewModel { get; }

        [System.Obsolete("Should convert view to bind to the Problems/Solutions ViewModel instead.")]
        bool HasRetry { get; }

        IMvxCommand CommandPlay { get; }

        IMvxCommand CommandShufflePlay { get; }

        IMvxCommand<IMediaDatum> CommandBrowse { get; }

        IMvxCommand<IMediaDatum> CommandDiscover { get; }

        IMvxCommand<IMediaDatum> CommandShowActions { get; }

        IMvxCommand CommandShowSortingOptions { get; }

        IMvxCommand CommandShowArtworkView { get; }

        IMvxCommand CommandShowArtistView { get; }

        /// <summary>
        /// Also declared with new. As a BehaviorSubject it replays the latest state to each new
        /// subscriber, so late views start from the current state.
        /// </summary>
        new BehaviorSubject<EEndpointViewModelState> ObservableState { get; }

        /// <summary>
        /// An ISubject, so the same object takes in and publishes the now-playing metadata.
        /// </summary>
        ISubject<IMediaMetadata> ObservableCurrentlyPlayingMetadata { get; }

        /// <summary>
        /// The Supports flags and the CanPerform flags are separate properties, so a view can show
        /// a feature yet have it refused.
        /// </summary>
        bool SupportsContentSorting { get; }

        bool SupportsContentFiltering { get; }

        bool CanPerformContentSorting { get; }

        bool CanPerformContentFiltering { get; }

        /// <summary>
        /// When this is set, a view can use the feature-disabled command to explain why sorting or
        /// filtering is refused.
        /// </summary>
        bool ItemCountExceedsLimitForSortingAndFiltering { get; }

        /// <summary>
        /// Filter term and filter mode are settable from the view. FilteredOutAllItems tells an
        /// empty filter result apart from an empty endpoint.
        /// </summary>
        string FilterTerm { get; set; }

        bool FilterModeActive { get; set; }

        bool FilteredOutAllItems { get; }

        IMvxCommand CommandEngageFilterMode { get; }

        IMvxCommand CommandClearFilter { get; }

        IMvxCommand CommandShowFeatureDisabledMessage { get; }
    }
}
