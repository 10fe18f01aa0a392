/*
 * A media endpoint cell that adds a logout command for streaming services.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels.MediaEndpointCells
{

    public interface IStreamingServiceCellViewModel : IMediaEndpointCellViewModel
    {
        IMvxCommand CommandLogout { get; }
    }

}
