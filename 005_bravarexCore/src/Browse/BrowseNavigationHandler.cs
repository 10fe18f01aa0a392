/*
 * Maps route paths under the Browse handler key to prepared view models, and builds the route
 * strings that lead back to them. GetViewModelForRouteNavigation switches on the path and reads
 * the query values that the static helpers write with the same key constants. Any path it does not
 * match goes to the base handler. GetViewModelForMetadataNavigation handles pin selection in the
 * same way.
 */
using System;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using bravarex.Core.Browse.RadioPresets.ViewModels;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.PinsSelection;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;

namespace bravarex.Core.Browse;

internal class BrowseNavigationHandler : MediaEndpointNavigationHandler
{
	/// <summary>
	/// Shared by the route switch and the navigation helpers, so a changed value still matches on
	/// both sides.
	/// </summary>
	public const string kAddMediaSourcesRoute = "addmediasources";
	public const string kStreamingServiceLoginRoute = "streamingservicelogin";
	/// <summary>
	/// Query key that the login route reads the service id from.
	/// </summary>
	public const string kStreamingServiceId = "streamingService";

	/// <summary>
	/// Optional query key. When it is present, its value must parse with bool.TryParse.
	/// </summary>
	private const string kSelectedRoomServiceLogin = "selectedRoom";
	private const string kPresentedFromMainView = "from-main-view";

	public BrowseNavigationHandler() : base("Browse", "Browse") { }

	public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
	{
		var path = segmentDescription.Path;
		var queries = segmentDescription.Query;

		DefaultViewModelParams viewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRouteSegment);

		switch (path)
		{
			case "radio":
				var radioPresetsViewModel = new RadioPresetsViewModel();
				radioPresetsViewModel.Prepare(viewModelParams);
				return radioPresetsViewModel;
			case "spotify.connect":
				var spotifyConnectInfoViewModel = new SpotifyConnectInfoViewModel();
				spotifyConnectInfoViewModel.Prepare(viewModelParams);
				return spotifyConnectInfoViewModel;
			case kAddMediaSourcesRoute:
				// The command gives the add view model a way to open the login route. For example,
				// id "abc" navigates into "streamingservicelogin?streamingService=abc".
				var addMediaEndpointViewModel = new AddMediaEndpointViewModel(new MvxCommand<string>((id) =>
				{
					Mvx.IoCProvider.Resolve<INavigationService>().NavigateInto(this.HandlerKey, $"{kStreamingServiceLoginRoute}?{kStreamingServiceId}={id}");
				}));
				addMediaEndpointViewModel.Prepare(viewModelParams);
				return addMediaEndpointViewModel;
			case kStreamingServiceLoginRoute:
				{
					// Marks the login page as modal in the bundle before the view model is
					// returned.
					bundleBuilder.SetModal("StreamingServiceLogin", "Page");

					// Read without a presence check, unlike the selectedRoom key.
					var streamingServiceId = queries[kStreamingServiceId];
					var loginViewModelParams = new ServiceLoginViewModelParams(this.HandlerKey, fullRouteSegment, streamingServiceId);
					var selectedRoomLogin = false;
					// A missing key leaves selectedRoomLogin false and selects the full-house
					// model. A value that fails bool.TryParse throws, and parsing ignores case, so
					// "True" and "false" both work.
					if (queries.ContainsKey(kSelectedRoomServiceLogin) && !bool.TryParse(queries[kSelectedRoomServiceLogin], out selectedRoomLogin))
					{
						throw new ArgumentException("Unable to parse bool from value associated with the 'selectedRoom' query key");
					}

					ServiceLoginBaseViewModel serviceLoginViewModel;
					if (selectedRoomLogin)
					{
						serviceLoginViewModel = new ServiceLoginSelectedRoomViewModel();
					}
					else
					{
						serviceLoginViewModel = new ServiceLoginFullHouseViewModel(false);
					}

					serviceLoginViewModel.Prepare(loginViewModelParams);
					return serviceLoginViewModel;
				}
		}

		// Paths not matched above, such as other endpoint routes, are resolved by the base
		// handler.
		return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
	}

	public override IMvxViewModel? GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
	{
		// Pin selection opens as an inline fullscreen modal built from the preset data. Every
		// other metadata type goes to the base handler.
		if (navigationInfo.SpecialNavigationType == ESpecialNavigationType.ShowPinSelection)
		{
			bundleBuilder.SetModal("Actions", "InlineFullscreen");

			var viewModelParams = new PinsSelectionViewModelParams(this.HandlerKey, fullRouteSegment, navigationInfo.Preset, navigationInfo.PresetSource);
			var pinsSelectionViewModel = new PinsSelectionViewModel();
			pinsSelectionViewModel.Prepare(viewModelParams);

			return pinsSelectionViewModel;
		}

		return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
	}

	public static void NavigateToStreamingServiceLoginProblemSolution(INavigationService navigationService, string streamingServiceId)
	{
		// Wraps the single navigation in its own multi-navigation and completes it. The overload
		// below lets callers add it to a larger chain.
		IMultiNavigation multiNav = navigationService.StartMultiNavigation();
		NavigateToStreamingServiceLoginProblemSolution(multiNav, streamingServiceId);
		multiNav.Complete();
	}

	public static void NavigateToStreamingServiceLoginProblemSolution(IMultiNavigation multiNav, string streamingServiceId)
	{
		// {true} formats as "True", which bool.TryParse accepts. For id "abc" this gives
		// "streamingservicelogin?selectedRoom=True&streamingService=abc", which always selects
		// ServiceLoginSelectedRoomViewModel.
		multiNav.NavigateInto("Browse", $"{kStreamingServiceLoginRoute}?{kSelectedRoomServiceLogin}={true}&{kStreamingServiceId}={streamingServiceId}");
	}

	public static void NavigateToAddMusicSourceBrowse(INavigationService navigationService)
	{
		// Switches to the Browse tab, resets its stack to the root, then pushes the add-sources
		// page, all in one completed multi-navigation.
		navigationService.StartMultiNavigation()
			.ChangeAppTab("Browse")
			.NavigateRoot("Browse")
			.NavigateInto("Browse", $"{kAddMediaSourcesRoute}?{kPresentedFromMainView}=true")
			.Complete();
	}
}
