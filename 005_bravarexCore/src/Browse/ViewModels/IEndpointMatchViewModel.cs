/*
 * Exposes the match tag and its associated search tab.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IEndpointMatchViewModel
    {
        ITag MatchTag { get; }

        ITag AssociatedSearchTab { get; }
    }
}
