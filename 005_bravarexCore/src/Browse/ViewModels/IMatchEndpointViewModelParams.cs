/*
 * Carries the search tab and match tag as numeric ids.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public interface IMatchEndpointViewModelParams
    {
        uint SearchTabId { get; }

        uint MatchTagId { get; }
    }
}
