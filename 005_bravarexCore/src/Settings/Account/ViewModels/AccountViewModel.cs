/*
 * Builds the account settings menu and its commands from a single snapshot of store state taken in
 * the constructor. The menu always has the add/remove-products item and the external
 * manage-systems item. A staff item is added for staff accounts, and an item to turn off beta
 * endpoints is added when those endpoints are configured. In-app items navigate within "More"
 * using the account handler's route constants. The manage-systems item instead goes through a
 * delegate that the view must set.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Account.Store;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public class AccountViewModel : MoreViewModelBase<DefaultViewModelParams>, IAccountViewModel
    {
        private readonly bool betaEndpointsActive;

        public AccountViewModel()
        {
            // Captured once, so later store changes don't rebuild the menu or change which
            // manage-systems address is opened.
            betaEndpointsActive = store.GetState().IsConfiguredToUseBetaEndpoints();

            var sections = new List<ISettingsMenuItem>(2);
            sections.Add(new BasicSettingsMenuItem(textProvider.Text("Settings.Account.Add.Remove.Products", "Add/Remove Systems"),
                                                   new MvxCommand(() =>
                                                   {
                                                       NavigationService.NavigateInto("More", AccountNavigationHandler.kAddRemoveProductRoute);
                                                   })));

            // Read only at construction. An account that becomes staff later sees the item only
            // when the view model is recreated.
            if (store.GetState().Account.LinnAccount.IsStaffAccount)
            {
                sections.Add(new BasicSettingsMenuItem("Contoso Staff",
                                                       new MvxCommand(() =>
                                                       {
                                                           NavigationService.NavigateInto("More", AccountNavigationHandler.kZendaNorRoute);
                                                       })));
            }

            // Marked OpensExternally, and its command depends on ManageSystemsOpenerDelegate being
            // set before the item is selected.
            sections.Add(new BasicSettingsMenuItem(textProvider.Text("Settings.Account.Manage.Products", "Open Manage Systems"),
                                                   ESettingsMenuItemType.OpensExternally,
                                                   new MvxCommand(DoOpenManageSystems)));

            if (betaEndpointsActive)
            {
                sections.Add(new BasicSettingsMenuItem(textProvider.Text("Settings.Account.DisableSysEndpoints", "Turn off sys endpoints"),
                                                       ESettingsMenuItemType.Plain,
                                                       new MvxCommand(DoTurnoffBetaEndpoints)));
            }
            Sections = sections;

            // Runs the chosen item's own command, so all menu behaviour stays with the items built
            // above.
            CommandSelect = new MvxCommand<ISettingsMenuItem>(setting => { setting.Command.Execute(); });
            CommandLogout = new MvxCommand(() =>
            {
                // Dispatches logout before leaving the page.
                store.Dispatch(new LinnAccountLogout());
                CommandNavigateBack.Execute();
            });
            CommandOpenAccountDeletion = new MvxCommand(() => NavigationService.NavigateInto("More", AccountNavigationHandler.kAccountDeletionRoute));

            PageTitle = textProvider.Text("Settings.Account.LinnAccount", "Contoso Account");
        }

        public override void OnInitialized()
        {
        }

        public IReadOnlyList<ISettingsMenuItem> Sections { get; }
        public IMvxCommand<ISettingsMenuItem> CommandSelect { get; }
        public IMvxCommand CommandLogout { get; }
        public IMvxCommand CommandOpenAccountDeletion { get; }

        /// <summary>
        /// The getter is private, so callers can only set it. The view supplies the
        /// platform-specific way of opening the page.
        /// </summary>
        public IManageSystemsOpenerDelegate ManageSystemsOpenerDelegate { private get; set; }

        void DoOpenManageSystems()
        {
            // Without a delegate, nothing opens. Debug builds assert and the call returns.
            if (ManageSystemsOpenerDelegate == null)
            {
                Do.DebugAssert("Attempting to open manage systems when an opener delegate hasn't been set.");
                return;
            }

            // Picks the beta or production address from the flag captured in the constructor.
            var baseUrl = betaEndpointsActive ? "https://beta.vendor.example/account/music-systems" : "https://www.vendor.example/account/music-systems";
            ManageSystemsOpenerDelegate.OpenManageSystems(baseUrl);
        }

        void DoTurnoffBetaEndpoints()
        {
            // Dispatches a disable action for the beta-endpoint cloud feature. Its two false
            // arguments are passed as given.
            store.Dispatch(new CloudFeatureDisable("linn_beta_endpoint", false, false));
        }
    }
}
