/*
 * A single callback that asks for cloud associations to be refreshed.
 */
namespace bravarex.Core.Account.Watchers
{
    public interface IRefreshCloudAssociations
    {
        void Refresh();
    }
}
