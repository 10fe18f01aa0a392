/*
 * Load lifecycle of an endpoint view model.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum EEndpointViewModelState
    {
        Loading,
        Contents,
        Empty,
        Error
    }
}
