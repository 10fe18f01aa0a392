/*
 * Endpoint parameters with an override that hides the layout button.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public interface IAdaptiveGridListViewModelParams : IEndpointViewModelParams
    {
        bool ForceHideLayoutButton { get; }
    }
}
