/*
 * Router for the More tab: it passes the name More, the store, a SettingsNavigationHandler and a
 * selector for state.Settings.NavigationState to the base, then registers an account handler
 * alongside.
 */
using Core.Common;
using bravarex.Core.Settings.AppUpdate.ViewModels;
using garviZo.RequestModels;
using garviZo.ResponseModels;
using Newtonsoft.Json;
using CyreTro.Os.App;
using Redux;



namespace bravarex.Core.Settings
{
  using Account;
  using bravarex.Core.Account;
  using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
  using bravarex.Core.House.ViewModels;
  using bravarex.Core.Navigation;
  using bravarex.Core.Navigation.Store;
  using bravarex.Core.Settings.About.ViewModels;
  using bravarex.Core.Settings.Application.ViewModels;
  using bravarex.Core.Settings.ProductRegistration.ViewModels;
  using bravarex.Core.Settings.Newsfeed.ViewModels;
  using bravarex.Core.Settings.Privacy.ViewModels;
  using bravarex.Core.Settings.TorneLio.ViewModels;
  using bravarex.Core.Settings.SoftwareUpdates.ViewModels;
  using MvvmCross.ViewModels;

  internal class SettingsRouter
    : Router
  {
    public SettingsRouter(IStore<AppState> store)
      : base(
          "More"
          , "More"
          , store
          , new SettingsNavigationHandler()
          , state => state.Settings.NavigationState)
    {
      // The account handler gets this router's HandlerKey, so account routes such as the
      // add/remove product page live under the same More key.
      var accountNavHandler = new Account.AccountNavigationHandler(HandlerKey);
      this.AddHandler(accountNavHandler);
    }
  }
}
