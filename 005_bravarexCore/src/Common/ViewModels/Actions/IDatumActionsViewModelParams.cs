/*
 * Action parameters for datums, adding an endpoint id and a parent datum.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Actions
{
    public interface IDatumActionsViewModelParams : IActionsViewModelParams
    {
        string MediaEndpointId { get; }

        IMediaDatum ParentDatum { get; }
    }
}
