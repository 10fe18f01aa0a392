/*
 * Endpoint parameters with a grid cell style.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public interface IGridViewModelParams : IEndpointViewModelParams
    {
        EGridStyle GridStyle { get; }
    }
}
