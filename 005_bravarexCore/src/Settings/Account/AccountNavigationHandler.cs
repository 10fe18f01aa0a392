/*
 * Maps account settings routes to their view models, creating and preparing a fresh view model for
 * each navigation. The router passes in the route's path, and the handler switches on it. Every
 * created view model gets default parameters built from this handler's key and the full route
 * segment. Paths the switch does not match go to the base handler's lookup.
 */
using MvvmCross.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Settings.Account.ViewModels;

namespace bravarex.Core.Settings.Account
{
    class AccountNavigationHandler : NavigationHandlerBase
    {
        /// <summary>
        /// Public alias of the private base segment, so other code can name the account root
        /// without seeing the private constant.
        /// </summary>
        public const string kRoot = kBaseSegment;
        public const string kAddRemoveProductRoute = "addremoveproduct";
        public const string kZendaNorRoute = "zendanor";
        public const string kLogOutRoute = "logout";
        public const string kAccountDeletionRoute = "accountdeletion";

        private const string kBaseSegment = "account";

        /// <summary>
        /// Registers under the given key with "account" as the segment this handler owns.
        /// </summary>
        public AccountNavigationHandler(string handlerKey)
            : base(handlerKey, kBaseSegment)
        {
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment,
                                                                     RouteSegmentDescription segmentDescription,
                                                                     PresentationBundleBuilder bundleBuilder)
        {
            // Only the path selects the view model. The bundle builder is used only when falling
            // through to the base lookup.
            var route = segmentDescription.Path;
            var vmParams = new DefaultViewModelParams(HandlerKey, fullRouteSegment);
            switch (route)
            {
                // Matches both the base segment and kRoot, since they hold the same string.
                case kBaseSegment:
                    var vm = new AccountViewModel();
                    vm.Prepare(vmParams);
                    return vm;
                case kAddRemoveProductRoute:
                    var apsVm = new AssociateProductsViewModel();
                    apsVm.Prepare(vmParams);
                    return apsVm;
                case kAccountDeletionRoute:
                    var deleteVm = new AccountDeletionViewModel();
                    deleteVm.Prepare(vmParams);
                    return deleteVm;
                case kZendaNorRoute:
                    var staffVm = new ZendaNorViewModel();
                    staffVm.Prepare(vmParams);
                    return staffVm;
                default:
                    return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
            }
        }
    }
}
