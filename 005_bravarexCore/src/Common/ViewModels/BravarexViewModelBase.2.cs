using MvvmCross;

using CyreTro.Media.Common;

using bravarex.Core.Browse;
using bravarex.Core.Media.Playback;
using bravarex.Core.Registration;
using bravarex.Core.Rooms;
using bravarex.Core.Services;

using meldaTo;
using CyreTro.Os.App;
using bravarex.Core.ValueConverters.Time.Playback;

namespace bravarex.Core.Common.ViewModels
{
    /// <summary>
    /// Parameters handed to a view model's Init; SourceHandler is the token later passed to
    /// NavigationService.ClearOpenActions by the view models shown here.
    /// </summary>
    public interface IBravarexViewModelParams
    {
        /// <summary>
        /// Handler token to be pushed on to the <see cref="INavigationService"/> stack
        /// before the <see cref="IBravarexViewModel"/> finishes initialising.
        /// </summary>
        string SourceHandler { get; set; }
        string RouteSegment { get; set; }
    }

    /// <summary>
    /// Helper class with default sets of viewmodel-parameters.
    /// </summary>
    public abstract class BravarexViewModelParams : IBravarexViewModelParams
    {
        /// <summary>
        /// Both values are stored as given; null or empty strings are not rejected here.
        /// </summary>
        public BravarexViewModelParams(
            string sourceHandler, 
            string routeSegment)
        {
            SourceHandler = sourceHandler;
            RouteSegment  = routeSegment;
        }

        /// <summary>
        /// Handler token to be pushed on to the <see cref="INavigationService"/> stack
        /// before the <see cref="IBravarexViewModel.Init(IBravarexViewModelParams)"/> finishes
        /// (<see cref="IBravarexViewModelParams"/>).
        /// </summary>
        public string SourceHandler { get; set; }
        public string RouteSegment  { get; set; }
    }
}
