/*
 * Groups the app's settings stores by area, each reached through its own read-only property.
 */
using bravarex.Core.Account.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.Settings.Store;

namespace bravarex.Core.Settings.Application
{
    public interface IBravarexSettings
    {
        IAccountSettings Account { get; }
        IHouseSettings House { get; }
        IBrowseSettings Browse { get; }
        ISearchSettings Search { get; }
        INavigationSettings Navigation { get; }
        IApplicationSettings Application { get; }
        IOnboardingSettings Onboarding { get; }

        /// <summary>
        /// Returns the whole settings tree as one AppState, the same type that state migration
        /// produces.
        /// </summary>
        AppState ToAppState();
    }
}
