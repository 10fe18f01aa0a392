/*
 * Whether any media endpoints are configured for the browse screen.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum EBrowseViewModelState
    {
        NoConfiguredEndpoints,
        HasConfiguredEndpoints,
    }
}
