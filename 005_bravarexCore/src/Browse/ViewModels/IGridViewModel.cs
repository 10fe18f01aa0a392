/*
 * Endpoint view model with a grid cell style.
 */
using bravarex.Core.Browse.ViewModels.ProblemSolutions;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IGridViewModel : IEndpointViewModel
    {
        EGridStyle GridStyle { get; }
    }
}
