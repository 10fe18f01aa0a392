/*
 * A single-method callback that a view model can call to start an update.
 */
namespace bravarex.Core.Settings.AppUpdate.ViewModels
{
    public interface IAppUpdateInvoker
    {
        void Update();
    }
}
