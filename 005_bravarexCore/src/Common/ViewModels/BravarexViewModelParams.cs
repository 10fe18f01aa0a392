using MvvmCross;


using bravarex.Core.Browse;

using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels
{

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
