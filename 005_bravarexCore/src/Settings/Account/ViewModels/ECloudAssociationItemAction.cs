/*
 * Lists the action a cloud association item permits: none, add or remove.
 */
namespace bravarex.Core.Settings.Account.ViewModels
{
    public enum ECloudAssociationItemAction
    {
        None,
        Add,
        Remove
    }
}
