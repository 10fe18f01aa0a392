/*
 * A single callback that opens system management, given a URL string.
 */
namespace bravarex.Core.Common.ViewModels
{
    public interface IManageSystemsOpenerDelegate
    {
        void OpenManageSystems(string urlToOpen);
    }
}
