/*
 * Maps route segments of the More tab to view models and offers static helpers that build
 * multi-step navigations into it. GetViewModelForRouteNavigation switches on the segment path.
 * Simple routes get a view model through WithParams, while the auth, newsfeed, contact, device
 * update, update privacy and product registration routes go through private handlers that read the
 * query string. The static helpers compose route strings with query parameters, such as
 * from-main-view=true, that those handlers later parse, so each builder and its handler must agree
 * on keys and formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garviZo;
using garviZo.RequestModels;
using garviZo.ResponseModels;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Settings
{
  using System;
  using bravarex.Core.Account;
  using bravarex.Core.Account.ViewModels;
  using bravarex.Core.Common.ViewModels;
  using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
  using bravarex.Core.House.ViewModels;
  using bravarex.Core.Navigation;
  using bravarex.Core.Presentation;
  using bravarex.Core.Settings.About.ViewModels;
  using bravarex.Core.Settings.Application.ViewModels;
  using bravarex.Core.Settings.AppUpdate.ViewModels;
  using bravarex.Core.Settings.Newsfeed.ViewModels;
  using bravarex.Core.Settings.Privacy.ViewModels;
  using bravarex.Core.Settings.ProductRegistration.ViewModels;
  using bravarex.Core.Settings.TorneLio.ViewModels;
  using bravarex.Core.Settings.SoftwareUpdates.ViewModels;
  using bravarex.Core.Settings.ViewModels;
  using MvvmCross;
  using MvvmCross.ViewModels;

  internal class SettingsNavigationHandler
    : NavigationHandlerBase
  {
    /// <summary>
    /// Route paths matched against the segment path in GetViewModelForRouteNavigation; kRoot opens
    /// the main settings list.
    /// </summary>
    public const string kRoot = "root";

    public const string kAuthRoute = "auth";

    public const string kAccountRoute = "account";

    public const string kTorneLioRoute = "tornelio";

    public const string kNewsfeedRoute = "newsfeed";

    /// <summary>
    /// Query key, not a path: its presence on the newsfeed route selects a single article by
    /// numeric id.
    /// </summary>
    public const string kNewsArticle = "newsarticle";

    public const string kAppUpdateRoute = "appupdate";

    public const string kSystemUpdateRoute = "device-updates";

    public const string kSystemUpdatePrivacyRoute = "devices-updates-privacy";

    public const string kApplicationRoute = "application";

    public const string kCurrentSubnetRoute = "currentsubnet";

    public const string kPreferredSubnetRoute = "preferredsubnet";

    public const string kPrivacyRoute = "privacy";

    public const string kAboutRoute = "about";

    public const string kAutoLockSettingRoute = "autoLock";

    public const string kUpnpLayoutSettingRoute = "upnpLayout";

    public const string kDefaultPlayModeSettingRoute = "defaultPlayMode";

    public const string kAppAppearanceSettingRoute = "appAppearance";

    public const string kSoftwareUpdateMenuRoute = "softwareupdates";

    public const string kProductRegistrationRoute = "productRegistration";

    public const string kDeviceId = "device-udn";

    public const string kBackNavigation = "canNavigateBack";

    /// <summary>
    /// Used as both the handler key and the segment name passed to the base, and as the tab and
    /// handler name in the static navigation helpers.
    /// </summary>
    private const string kBaseSegment = "More";

    private const string kResponseType = "id_token token";

    private const string kScope = "openid association_management email";

    private const string kLoginFromPlaylists = "loginFromPlaylists";

    /// <summary>
    /// Query key marking a page opened from outside the More tab; the auth handler turns it into a
    /// modal presentation.
    /// </summary>
    internal const string kPresentedFromMainView = "from-main-view";

    /// <summary>
    /// Query key whose value carries the escaped product list built by
    /// NavigateToProductRegistrationForm and parsed by HandleProductRegistrationRoute.
    /// </summary>
    public const string kProductRegistrationInfosParam = "productInfos";

    public const string kRecoverDevicesRoute = "recover-devices";

    private readonly Common.ViewModels.Actions.IActionNavigationHandler actionsNavigation;


    public SettingsNavigationHandler()
      : base(kBaseSegment, kBaseSegment)
    {
      this.actionsNavigation = new Common.ViewModels.Actions.ActionNavigationHandler(this.HandlerKey, this.HandlerKey);
    }


    /// <summary>
    /// Paths not listed fall through to the base implementation. The application route passes on
    /// only whether the from-main-view key is present, so any value, even false, sets
    /// PresentedFromMainView.
    /// </summary>
    public override IMvxViewModel GetViewModelForRouteNavigation(
        string fullRouteSegment
      , RouteSegmentDescription segmentDescription
      , PresentationBundleBuilder bundleBuilder) =>
      segmentDescription.Path switch
      {
        kRoot => new SettingsViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kAuthRoute => this.HandleAuthRoute(segmentDescription, bundleBuilder, fullRouteSegment),
        kNewsfeedRoute => this.HandleNewsfeedRoute(segmentDescription, fullRouteSegment),
        kTorneLioRoute => this.HandleTorneLioRoute(segmentDescription, fullRouteSegment),
        kAppUpdateRoute => new AppUpdateViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kSystemUpdateRoute => this.HandleSystemUpdateRoute(segmentDescription, fullRouteSegment),
        kSystemUpdatePrivacyRoute => this.HandleSystemUpdatePrivacyRoute(segmentDescription, fullRouteSegment),
        kApplicationRoute => new ApplicationViewModel()
          .WithParams(this.HandlerKey, fullRouteSegment
            , new ApplicationViewModelParams(this.HandlerKey, fullRouteSegment)
              {
                PresentedFromMainView = segmentDescription.Query.ContainsKey(kPresentedFromMainView)
              }),
        kSoftwareUpdateMenuRoute => new SoftwareUpdateMenuViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kPrivacyRoute => new PrivacyViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kAboutRoute => new AboutViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kPreferredSubnetRoute => new PreferredSubnetViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kCurrentSubnetRoute => new CurrentSubnetViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kAutoLockSettingRoute => new AutoLockPreferenceSelectionViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kUpnpLayoutSettingRoute => new UpnpLayoutPreferencesViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kDefaultPlayModeSettingRoute => new DefaultPlayModePreferenceSelectionViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kAppAppearanceSettingRoute => new AppAppearancePreferenceViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        kProductRegistrationRoute => this.HandleProductRegistrationRoute(segmentDescription, fullRouteSegment),
        kRecoverDevicesRoute => new DeviceRecoveryViewModel().WithParams(this.HandlerKey, fullRouteSegment),
        _ => base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder)
      };



    /// <summary>
    /// Resets the Rooms and More stacks to their roots, switches to the More tab, then pushes the
    /// contact page with from-main-view=true, which HandleTorneLioRoute parses as a bool; all steps
    /// sit in one multi-navigation ended by Complete.
    /// </summary>
    public static void NavigateToTorneLioProblemSolution(
      INavigationService navigationService)
    {
      navigationService.StartMultiNavigation()
        .NavigateRoot("Rooms")
        .NavigateRoot(SettingsNavigationHandler.kBaseSegment)
        .ChangeAppTab(SettingsNavigationHandler.kBaseSegment)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, $"{SettingsNavigationHandler.kTorneLioRoute}?{kPresentedFromMainView}=true")
        .Complete();
    }

    public static void NavigateToLinnAccountLoginThenAssociateProductsProblemSolution(INavigationService navService)
    {
      // The return route holds its own ? and = characters; the IMultiNavigation overload escapes
      // it so they do not split the auth route's query. Example: it becomes
      // account%2Faddremoveproduct%3Ffrom-main-view%3Dtrue.
      var returnRoute = $"account/addremoveproduct?from-main-view=true";
      SettingsNavigationHandler.NavigateToLinnAccountLoginProblemSolution(navService, returnRoute);
    }


    /// <summary>
    /// Wraps the IMultiNavigation overload in its own multi-navigation and completes it; callers
    /// already building a chain should use that overload instead.
    /// </summary>
    public static void NavigateToLinnAccountLoginProblemSolution(
      INavigationService navigationService
      , string? returnRoute = null)
    {
      var multiNav = navigationService.StartMultiNavigation();
      NavigateToLinnAccountLoginProblemSolution(multiNav, returnRoute);

      multiNav.Complete();
    }
    
    /// <summary>
    /// Encodes each product as serial;name;room, joins the products with commas and escapes the
    /// whole string into one query value. Example: two products give
    /// A1;Amp;Lounge,B2;Speaker;Kitchen before escaping. HandleProductRegistrationRoute reverses
    /// this, so the field order here must match its indexes.
    /// </summary>
    public static void NavigateToProductRegistrationForm(
      INavigationService navigationService, List<ProductRegistrationInfo> productInfos)
    {
      var multiNav = navigationService.StartMultiNavigation();
      var regInfoStrings = new List<string>();

      var allRegInfosString = string.Empty;
      foreach (var productInfo in productInfos)
      {
        regInfoStrings.Add($"{productInfo.SerialNumber};{productInfo.ProductName};{productInfo.RoomName}");
      }
      allRegInfosString = Uri.EscapeDataString(string.Join(",", regInfoStrings));
      
      var regRoute = $"{kProductRegistrationRoute}?{kProductRegistrationInfosParam}={allRegInfosString}";
      
      // The More root is navigated to first, so the registration page is pushed on top of the
      // root.
      multiNav
        .ChangeAppTab(SettingsNavigationHandler.kBaseSegment)
        .NavigateTo(kBaseSegment, kRoot)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, regRoute);

      multiNav.Complete();
    }

    /// <summary>
    /// Adds the auth step to a caller's chain without completing it. A non-null return route is
    /// escaped and appended under ActionNavigationHandler.kReturnRouteId, which HandleAuthRoute
    /// reads back into ReturnRoute; null appends nothing.
    /// </summary>
    public static void NavigateToLinnAccountLoginProblemSolution(
      IMultiNavigation multiNav
      , string? returnRoute = null)
    {
      var authRouteSegment = new System.Text.StringBuilder(
        $"{SettingsNavigationHandler.kAuthRoute}?{kPresentedFromMainView}=true");

      if (returnRoute != null)
      {
        authRouteSegment.Append(
          $"&{Common.ViewModels.Actions.ActionNavigationHandler.kReturnRouteId}={System.Uri.EscapeDataString(returnRoute)}");
      }

      multiNav
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, authRouteSegment.ToString());
    }

    /// <summary>
    /// Same split as the login helpers: this overload owns and completes the multi-navigation,
    /// while the next one adds steps to a caller's chain.
    /// </summary>
    public static void NavigateToProductAssociationProblemSolution(
      INavigationService navigationService)
    {
      var multiNav = navigationService.StartMultiNavigation();
      NavigateToProductAssociationProblemSolution(multiNav);
      multiNav.Complete();
    }

    public static void NavigateToProductAssociationProblemSolution(
      IMultiNavigation multiNav)
    {
      var addRemoveSegment = "addremoveproduct?from-main-view=true";

      // Resets the More stack, then pushes the account page before the add/remove page, so the
      // account page lies beneath it on the stack.
      multiNav
        .ChangeAppTab(SettingsNavigationHandler.kBaseSegment)
        .NavigateRoot(SettingsNavigationHandler.kBaseSegment)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, SettingsNavigationHandler.kAccountRoute)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, addRemoveSegment);
    }

    /// <summary>
    /// Opens the current subnet page with the application settings page pushed beneath it on a
    /// freshly reset More stack.
    /// </summary>
    public static void NavigateToCurrentSubnet(
      INavigationService navigationService)
    {
      navigationService.StartMultiNavigation()
        .ChangeAppTab(SettingsNavigationHandler.kBaseSegment)
        .NavigateRoot(SettingsNavigationHandler.kBaseSegment)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, SettingsNavigationHandler.kApplicationRoute)
        .NavigateInto(SettingsNavigationHandler.kBaseSegment, SettingsNavigationHandler.kCurrentSubnetRoute)
        .Complete();
    }

    /// <summary>
    /// Builds the sign-in view model. Each boolean query key is optional and defaults to false when
    /// absent, but a present value that bool.TryParse rejects throws. A fresh GUID in N format (32
    /// hex digits, no hyphens) becomes the crsf token that is given to the auth URL builder and
    /// kept in the params. The store's beta setting picks which auth and redirect URLs are used.
    /// </summary>
    private IMvxViewModel HandleAuthRoute(
      RouteSegmentDescription segmentDescription
      , PresentationBundleBuilder bundleBuilder
      , string fullRoute)
    {
      var routeParams          = segmentDescription.Query;
      var presentedFromMainView = false;

      if (routeParams.ContainsKey(kPresentedFromMainView)
          && !bool.TryParse(routeParams[kPresentedFromMainView], out presentedFromMainView))
      {
        throw new ArgumentException(
          $"Unable to parse bool from value associated with the " +
          $"'{kPresentedFromMainView}' query key");
      }

      bool isPresentedForPlaylist = false;

      // This key only decides whether the playlist message body is set.
      if (routeParams.ContainsKey(kLoginFromPlaylists) 
        && !bool.TryParse(routeParams[kLoginFromPlaylists], out isPresentedForPlaylist))
      {
        throw new Exception("Unable to parse bool from value associated with " +
          $"'{kLoginFromPlaylists}' key");
      }

      bool configurePlaylistsOnSuccess = false;

      if (routeParams.ContainsKey("configure-playlists-on-exit")
        && !bool.TryParse(routeParams["configure-playlists-on-exit"], out configurePlaylistsOnSuccess))
      {
        throw new Exception("Unable to parse bool from value associated with " +
          "'configure-playlists-on-exit' key");
      }


      var textProvider          = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

      var header = string.Empty;
      var message = string.Empty;

      if (isPresentedForPlaylist)
      {
        message = textProvider.Text(
          "Settings.Account.PlaylistsMessage",
          "Sign in to your Brightwave account for access to your cloud stored playlists");
      }

      // The return route and handler are passed through raw when present and as null otherwise;
      // the account login helpers above supply the route value.
      string? returnRoute = routeParams.TryGetValue(Common.ViewModels.Actions.ActionNavigationHandler.kReturnRouteId, out var value) ? value : null;

      string? returnHandler = routeParams.TryGetValue(Common.ViewModels.Actions.ActionNavigationHandler.kReturnHandlerId, out var hVal) ? hVal : null;

      
      var crsfToken = Guid.NewGuid()
        .ToString("N");

      var isConfiguredToUseBetaEndpoints = Mvx.IoCProvider
        .Resolve<Redux.IStore<AppState>>()
        .GetState()
        .IsConfiguredToUseBetaEndpoints();

      // Playlists are configured after sign-in when this is asked for explicitly, or whenever the
      // page did not come from the main view. Example: from-main-view=true with no configure key
      // gives false; no from-main-view key gives true.
      var authViewModelParams = new AuthViewModelParams(
          this.HandlerKey,
          fullRoute)
      {
        AuthUrl                  = isConfiguredToUseBetaEndpoints ? AccountManager.CreateBetaAuthUrl(crsfToken) : AccountManager.CreateAuthUrl(crsfToken),
        RedirectUrl              = isConfiguredToUseBetaEndpoints ? "https://beta.vendor.example/signin-oidc" : "https://www.vendor.example/signin-oidc",
        CrsfToken                = crsfToken,
        IsPresentedFromMainView  = presentedFromMainView,
        ConfigurePlaylistsOnSuccess = configurePlaylistsOnSuccess || !presentedFromMainView,
        MessageBody              = message,
        MessageHeader            = header,
        ReturnRoute = returnRoute,
        ReturnRouteHandler = returnHandler
      };

      if (presentedFromMainView)
      {
        bundleBuilder.SetModal(this.HandlerKey, "Page");  // Next view is a modal.
      }

      return new AuthViewModel()
        .WithParams(
        this.HandlerKey
        , fullRoute
        , authViewModelParams);
    }

    /// <summary>
    /// Without the newsarticle key the newsfeed list opens. With it, the value goes through
    /// Convert.ToUInt32, so ?newsarticle=42 opens article 42, while a non-numeric or out-of-range
    /// value throws.
    /// </summary>
    private IMvxViewModel HandleNewsfeedRoute(
      RouteSegmentDescription segmentDescription 
      , string fullRoute)
    {

      var viewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRoute);
      if (!segmentDescription.Query.ContainsKey(kNewsArticle))
      {
        return new NewsfeedViewModel().WithParams(this.HandlerKey, fullRoute);
      }

      var newsfeedItemId = Convert.ToUInt32(segmentDescription.Query[kNewsArticle]);
      viewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRoute);
      return new NewsArticleViewModel(newsfeedItemId).WithParams(viewModelParams);
    }

    /// <summary>
    /// Parses from-main-view the same way as the auth route (absent means false, an unparseable
    /// value throws), then prepares the contact view model directly with Prepare instead of
    /// WithParams.
    /// </summary>
    private IMvxViewModel HandleTorneLioRoute(
      RouteSegmentDescription segmentDescription
      , string fullRoute)
    {
      var viewModel = new TorneLioViewModel();

      var presentedFromMainView = false;

      if (segmentDescription.Query.ContainsKey(kPresentedFromMainView)
          && !bool.TryParse(segmentDescription.Query[kPresentedFromMainView], out presentedFromMainView))
      {
        throw new ArgumentException(
          $"Unable to parse bool from value associated with the " +
          $"'{kPresentedFromMainView}' query key");
      }

      var viewModelParams = new TorneLioViewModelParams(
          this.HandlerKey
        , fullRoute
        )
        {
          PresentedFromMainView = presentedFromMainView
        };

      viewModel.Prepare(viewModelParams);
      return viewModel;
    }

    private IMvxViewModel HandleSystemUpdateRoute(RouteSegmentDescription segmentDescription, string fullRoute)
    {
      var viewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRoute);
      return new DeviceUpdateViewModel().WithParams(viewModelParams);
    }

    /// <summary>
    /// The devicesToUpdate query key is required; its raw string value is handed to the policy
    /// acceptance params without being parsed here.
    /// </summary>
    private IMvxViewModel HandleSystemUpdatePrivacyRoute(RouteSegmentDescription segmentDescription, string fullRoute)
    {
      Do.Assert(segmentDescription.Query.ContainsKey("devicesToUpdate"));

      var viewModelParams = new UpdateDevicePolicyAcceptanceViewModelParams(
        this.HandlerKey
        , fullRoute
        , segmentDescription.Query["devicesToUpdate"]);
        
      return new UpdateDevicePolicyAcceptanceViewModel().WithParams(viewModelParams);
    }

    /// <summary>
    /// Rebuilds the list produced by NavigateToProductRegistrationForm: unescape, split on commas
    /// while dropping empty entries, then split each entry on semicolons and read fields 0 to 2.
    /// Each entry must have at least three fields or the indexing throws. A missing query key
    /// yields an empty list.
    /// </summary>
    private IMvxViewModel HandleProductRegistrationRoute(
      RouteSegmentDescription segmentDescription,
      string fullRoute)
    {
      var navVm = new ProductRegistrationViewModel();
      
      var registrationInfos = new List<ProductRegistrationInfo>();

      if (segmentDescription.Query.ContainsKey(SettingsNavigationHandler.kProductRegistrationInfosParam))
      {
        var productInfos = Uri.UnescapeDataString(
            segmentDescription.Query[kProductRegistrationInfosParam])
          .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < productInfos.Length; i++)
        {
          var productInfoFields = productInfos[i].Split(';');
          registrationInfos.Add(new ProductRegistrationInfo
          {
            SerialNumber = productInfoFields[0],
            ProductName = productInfoFields[1],
            RoomName = productInfoFields[2]
          });
        }
      }

      var viewModelParams = new ProductRegistrationViewModelParams(
          HandlerKey
        , fullRoute
        , registrationInfos);

      navVm.Prepare(viewModelParams);
      return navVm;
    }
  }
}
