/*
 * Screen for choosing media endpoints from a grouped collection.
 */
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IAddMediaEndpointViewModel : IBravarexViewModel
    {
        IGroupedEndpointCollection EndpointCollection { get; }
         
        /// <summary>
        /// A single command toggles a cell's configured state, so adding and removing share one
        /// path.
        /// </summary>
        MvxCommand<IMediaEndpointCellViewModel> CommandToggleConfiguredMediaEndpoint { get; }
    }
}
