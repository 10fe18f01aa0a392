/*
 * Parameter objects for view models: both classes hand a source handler and route segment to the
 * shared base, and the information variant also carries media metadata and an endpoint id.
 */
using MvvmCross.ViewModels;
using CyreTro.Os.App;


namespace bravarex.Core.Common.ViewModels
{
    public class DefaultViewModelParams : BravarexViewModelParams
    {
        public DefaultViewModelParams(string sourceHandler, string routeSegment)
            : base (sourceHandler, routeSegment)
        {
        }
    }

    public class InformationViewModelParams : BravarexViewModelParams, IInformationViewModelParams
    {
        public InformationViewModelParams(string sourceHandler, string routeSegment) 
            : base(sourceHandler,routeSegment)
        {
        }

        /// <summary>
        /// The constructor never sets this, so it stays null until a caller assigns it.
        /// </summary>
        public IMediaMetadata? Metadata { get; set; }

        public string MediaEndpointId { get; set; }
    }
}
