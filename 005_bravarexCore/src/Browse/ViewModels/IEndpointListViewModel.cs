/*
 * Exposes the tag a list view is built from.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IEndpointListViewModel
    {
        ITag ListTag { get; }
    }
}
