/*
 * Carries the list tag as a numeric id.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public interface IListEndpointViewModelParams
    {
        uint ListTagId { get; }
    }
}
