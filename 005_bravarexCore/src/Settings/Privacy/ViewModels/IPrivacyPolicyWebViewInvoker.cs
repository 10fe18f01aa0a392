/*
 * A callback that a view model calls to show the privacy policy.
 */
namespace bravarex.Core.Settings.Privacy.ViewModels
{
    public interface IPrivacyPolicyWebViewInvoker
    {
        void ViewPrivacyPolicy();
    }
}
