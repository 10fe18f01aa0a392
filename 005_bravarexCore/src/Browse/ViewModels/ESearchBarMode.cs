/*
 * Whether the search bar searches or filters.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum ESearchBarMode
    {
        Search,
        Filter
    }
}
