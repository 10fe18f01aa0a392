/*
 * Builds the header and solution list shown when a streaming service cannot be used, choosing
 * among retry, discovery, not-found, disabled, unsupported, login, login-error and association
 * outcomes. Four watchers, set up through ConfigureWatchers from the constructor, hold in fields
 * the room search flag, current room availability, the service state for this id and internet
 * connectivity. Each watcher signals UpdateModerator after writing its field. UpdateSolutions
 * dispatches on CurrentProblem, and for an unavailable service it settles room discovery first and
 * only then branches on the service state. Several solutions run actions later, either navigating
 * through the host's NavigationService or dispatching a relogin to the store.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.House;
using bravarex.Core.Ncsi;
using bravarex.Core.Settings;
using CyreTro.Os.App;

using StreamingService;

using meldaTo;

using Redux;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions.SolutionFactories
{
    internal class StreamingServiceSolutionFactory : SolutionFactoryBase
    {
        private readonly string streamingServiceId;
        private bool isSearchingForRooms;
        private bool isCurrentRoomAvailable;
        private bool hasInternetConnectivity;
        private EStreamingServiceState currentServiceState;

        public StreamingServiceSolutionFactory(ILog log, IStore<AppState> store, ILocalisedTextProvider textProvider, IProblemSolutionsSupportingViewModel hostViewModel, string streamingServiceId)
            : base(log, store, textProvider, hostViewModel)
        {
            // Stored before ConfigureWatchers is called, because the service-state selector and
            // several solution actions read it.
            this.streamingServiceId = streamingServiceId;

            ConfigureWatchers();
        }


        protected override (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateSolutions()
        {
            // Unlisted problem types give a null header and a null list.
            switch (CurrentProblem)
            {
                case EProblemType.EndpointError: return UpdateOnError();
                case EProblemType.EndpointUnavailable: return UpdateOnUnavailable();
                case EProblemType.None: return UpdateOnNoError();
            }
            return (null, null);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnError()
        {
            var description = TextProvider.Text("Problem.Error.StreamingService", "Failed to communicate with the service.");
            // The second argument is true whenever the NCSI status is anything other than
            // InternetAccess, so the retry factory is told when the failure happened without
            // internet access.
            return SolutionViewModelFactory.CreateForRetryCase(description, !hasInternetConnectivity);
        }

        /// <summary>
        /// Room discovery is settled first. With the room absent, an active search gives the
        /// waiting view and no search gives not-found. An available room reaches the service-state
        /// switch whatever the search flag says. For example, searching true with available true
        /// still goes to UpdateOnUnavailableWhenDevicePresent.
        /// </summary>
        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnUnavailable()
        {
            var isSearching = isSearchingForRooms;
            var isAvailable = isCurrentRoomAvailable;
            if (isSearching && !isAvailable)
            {
                return UpdateOnSearching();
            }
            if (!isSearching && !isAvailable)
            {
                return UpdateOnRoomNotFound();
            }

            return UpdateOnUnavailableWhenDevicePresent();
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnSearching()
        {
            var description = TextProvider.Text("Problem.Discovery.MusicSystem.Wait", "Searching for your music system...");
            return SolutionViewModelFactory.CreateForDiscoveryWaitingCase(description);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnRoomNotFound()
        {
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Discovery.MusicSystem.NotFound", "Failed to find your music system"), "", "", false);
            var solutions = new List<ISolutionViewModel>
            {
                SolutionViewModelFactory.CreateConnectionSolution("Solution.Connection.Description", "Solution.Connection.Action"),
                SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Discovery]"),
            };
            return (headerUpdate, solutions);
        }

        /// <summary>
        /// Called only from UpdateOnUnavailable, once the current room is available.
        /// </summary>
        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnUnavailableWhenDevicePresent()
        {
            // Both login errors share the retry hint, while both login forms share the login
            // hint. States not listed here, including Unknown, give a null header and a null list.
            switch (currentServiceState)
            {
                case EStreamingServiceState.Disabled: return UpdateOnServiceDisabled();
                case EStreamingServiceState.Unsupported: return UpdateOnServiceUnsupported();
                case EStreamingServiceState.NotAssociated: return UpdateOnNotAssoicated();
                case EStreamingServiceState.UPLoginError:
                case EStreamingServiceState.OAuthLoginError: return UpdateOnLoginError();
                case EStreamingServiceState.OAuthLogin:
                case EStreamingServiceState.UPLogin: return UpdateOnNoCredentials();
            }

            return (null, null);
        }

        /// <summary>
        /// A disabled service offers only the TorneLio solution, with its own bracketed string.
        /// </summary>
        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnServiceDisabled()
        {
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.StreamingService.Disabled", "Streaming service disabled on your music system."), "", "", false);
            var solutions = new List<ISolutionViewModel>();
            solutions.Add(SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Disabled]"));
            return (headerUpdate, solutions);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnServiceUnsupported()
        {
            // The required firmware is looked up for the service id. It is shown in the header's
            // second field and, through the localised format, in the first solution. If no
            // localised format exists, the fallback is an empty string, and string.Format then
            // gives an empty description.
            var supportedFirmware = $"Firmware required: {StreamingServiceHelpers.GetSupportedFirmwareForServiceId(streamingServiceId)}";
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.StreamingService.Unsupported", "Your system must be updated before you can use this service."), supportedFirmware, "", false);
            var solutions = new List<ISolutionViewModel>();
            var firmwareRequirement = StreamingServiceHelpers.GetSupportedFirmwareForServiceId(streamingServiceId);
            var action = TextProvider.Text("Solution.Unsupported.Action.Legacy", "Update firmware");
            var description = string.Format(TextProvider.Text("Solution.Unsupported.DescriptionFormat.Legacy", string.Empty), firmwareRequirement);
            solutions.Add(SolutionViewModel.WithDescriptionAndAction(description, action));
            solutions.Add(SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Unsupported]"));
            return (headerUpdate, solutions);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnNoCredentials()
        {
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Auth.StreamingService", "You must login before you can use this service."), "", "", false);
            // HostViewModel must implement IBravarexViewModel, or these casts throw
            // InvalidCastException.
            var sourceHandler = ((IBravarexViewModel)HostViewModel).SourceHandler;
            // The navigation runs only when the login solution's action fires. It uses the host's
            // navigation service at that moment and this factory's service id.
            var loginOption = SolutionViewModel.WithAction(TextProvider.Text("Solution.Auth.StreamingService.Action", "Login"), () => {
                BrowseNavigationHandler.NavigateToStreamingServiceLoginProblemSolution(((IBravarexViewModel)HostViewModel).NavigationService, streamingServiceId);
            });
            var solutions = new List<ISolutionViewModel>
            {
                loginOption,
                SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Login]"),
            };
            return (headerUpdate, solutions);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnLoginError()
        {
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.LoginError.StreamingService", "Failed to login."), "", "", false);
            // Retry dispatches StreamingServiceReloginSelectedRoom for this service id instead of
            // navigating.
            var retryOption = SolutionViewModel.WithAction(TextProvider.Text("Solution.Retry.Action", "Retry"), () => {
                Store.Dispatch(new StreamingServiceReloginSelectedRoom(streamingServiceId));
            });
            var solutions = new List<ISolutionViewModel>
            {
                retryOption,
                SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Relogin]"),
            };
            return (headerUpdate, solutions);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnNotAssoicated()
        {
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Association.StreamingService", "Your system must be associated with a Peldevio account before using this service."), "", "", false);
            var sourceHandler = ((IBravarexViewModel)HostViewModel).SourceHandler;
            // The access token is read from the store when the action runs, not when the list is
            // built. A non-empty token goes straight to product association, while a null or empty
            // one goes through account login first.
            var associateDevicesNavigation = SolutionViewModel.WithAction(TextProvider.Text("Solution.Association.StreamingService.Action", "Associate Device"), () => { 
                if (!string.IsNullOrEmpty(Store.GetState().Account.LinnAccount.AccessToken))
                {
                    SettingsNavigationHandler.NavigateToProductAssociationProblemSolution(((IBravarexViewModel)HostViewModel).NavigationService);
                }
                else {
                    SettingsNavigationHandler.NavigateToLinnAccountLoginThenAssociateProductsProblemSolution(((IBravarexViewModel)HostViewModel).NavigationService);
                }

            });
            var solutions = new List<ISolutionViewModel>
            {
                associateDevicesNavigation,
                SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~SS~Association]"),
            };
            return (headerUpdate, solutions);
        }

        protected override void CreateWatchers(CompositeDisposable watchers)
        {
            // Each watcher writes its field before signalling, so anything the signal triggers
            // reads the new value. DistinctUntilChanged drops repeated equal values.
            watchers.Add(Store
                .Select(state => state.House.IsSearchingForRooms)
                .DistinctUntilChanged()
                .Subscribe(isSearching => {
                        isSearchingForRooms = isSearching;
                        UpdateModerator.Signal();
                    }));

            // Current room availability comes from a CurrentRoomAvailabilityWatcher built on the
            // same store.
            var availabilityWatcher = new CurrentRoomAvailabilityWatcher(Store);
            watchers.Add(availabilityWatcher
                .WhenRoomAvailabilityChanges
                .DistinctUntilChanged()
                .Subscribe(currentRoomAvailable => {
                    isCurrentRoomAvailable = currentRoomAvailable;
                    UpdateModerator.Signal();
                }));

            watchers.Add(Store
                .Select(state => 
                {
                    // The lookup runs on every store change, but DistinctUntilChanged passes only
                    // a changed service state on to the field.
                    if(state.Browse.StreamingServiceState.TryGetValue(streamingServiceId, out var serviceState))
                    {
                        // An id with a null entry counts as Unknown, the same as an id that is
                        // missing.
                        return serviceState?.ServiceState ?? EStreamingServiceState.Unknown;
                    }
                    return EStreamingServiceState.Unknown;
                })
                .DistinctUntilChanged()
                .Subscribe(serviceState => {
                    currentServiceState = serviceState;
                    UpdateModerator.Signal();
                }));

            watchers.Add(Store
                .Select(state => state.NCSI.ConnectionStatus)
                .DistinctUntilChanged()
                .Subscribe(connectionState => {
                    // Only InternetAccess counts as connected. Every other status sets the flag
                    // false, which UpdateOnError passes on negated.
                    hasInternetConnectivity = connectionState == ENetworkConnectivityStatus.InternetAccess;
                    UpdateModerator.Signal();
                }));
        }
    }
}
