/*
 * How an endpoint view is driven: browse a datum, list by tag, or match.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum EEndpointAction
    {
        Browse,
        List,
        Match
    }
}
