using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.ViewModels
{
    /// <summary>
    /// This interface allows other parts of the application to query the tabs that
    /// are currently available in the main app.
    /// </summary>
    public interface IMainViewModel
    {
        /// <summary>Gets the value of MoreBadgeCount.</summary>
        int MoreBadgeCount { get; }

        /// <summary>
        /// Gets the view model for the tab identified by the given tab key, or null if
        /// no tab with that key exists.
        /// </summary>
        IBravarexViewModel ViewModelForTab(string tabKey);

        /// <summary>
        /// Returns true if the view model is holding onto a tab with the given key, else false.
        /// </summary>
        bool HasTabWithKey(string tabKey);

    }
}
