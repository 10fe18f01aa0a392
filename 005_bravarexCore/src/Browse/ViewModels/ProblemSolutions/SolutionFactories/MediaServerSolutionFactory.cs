/*
 * Builds the header text and solution list shown for a media server problem, choosing them from
 * the current problem type and two flags kept in step with the Redux store. The constructor stores
 * the endpoint id and then calls ConfigureWatchers. The watchers created in CreateWatchers update
 * the flags and signal UpdateModerator, and UpdateSolutions reads the flags to pick a branch.
 * Results for an unavailable endpoint depend on whether a server search is running and on whether
 * the endpoint cache marks the endpoint as available.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using CyreTro.Os.App;

using meldaTo;

using Redux;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions.SolutionFactories
{
    internal class MediaServerSolutionFactory : SolutionFactoryBase
    {
        private readonly string mediaEndpointId;
        private bool isSearchingForServers;
        private bool isMediaServerAvailable;

        public MediaServerSolutionFactory(ILog log, IStore<AppState> store, ILocalisedTextProvider textProvider, IProblemSolutionsSupportingViewModel hostViewModel, string mediaEndpointId)
            : base(log, store, textProvider, hostViewModel)
        {
            // Stored before ConfigureWatchers is called, because the availability selector in
            // CreateWatchers reads it.
            this.mediaEndpointId = mediaEndpointId;

            ConfigureWatchers();
        }

        protected override (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateSolutions()
        {
            // Any problem type other than the three listed gives a null header and a null list.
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
            var description = TextProvider.Text("Problem.Error.MediaServer", "Failed to communicate with your media server.");
            return SolutionViewModelFactory.CreateForRetryCase(description, false, "[MEP~Music~Discovery]");
        }

        /// <summary>
        /// The flags are copied to locals once, so every branch tests the same snapshot. A running
        /// search takes precedence over absence. When no search runs and the endpoint is available,
        /// the empty header and kEmptySolutionList are returned. For example, with
        /// isSearchingForServers false and isMediaServerAvailable false, the result is the
        /// not-found header with the connection and TorneLio solutions.
        /// </summary>
        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnUnavailable()
        {
            var headerUpdate = HeaderUpdateInformation.Empty;
            IReadOnlyList<ISolutionViewModel> solutions = kEmptySolutionList;

            var isSearching = isSearchingForServers;
            var isDevicePresent = isMediaServerAvailable;
            if (isSearching)
            {
                var description = TextProvider.Text("Problem.Discovery.MediaServer.Wait", "Searching for your media server...");
                (headerUpdate, solutions) = SolutionViewModelFactory.CreateForDiscoveryWaitingCase(description);
            }
            else if (!isDevicePresent)
            {
                headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Discovery.MediaServer.NotFound", "Failed to find your music system"), "", "", false);
                solutions = new List<ISolutionViewModel>
                {
                    SolutionViewModelFactory.CreateConnectionSolution("Solution.Connection.Description", "Solution.Connection.Action"),
                    SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~Music~Discovery]"),
                };
            }

            return (headerUpdate, solutions);
        }

        protected override void CreateWatchers(CompositeDisposable watchers)
        {
            // Both watchers store the new value before signalling, so anything the signal triggers
            // reads it. DistinctUntilChanged stops repeated equal values from signalling again.
            watchers.Add(Store
                .Select(state => state.Browse.IsSearching)
                .DistinctUntilChanged()
                .Subscribe(isSearching => {
                    isSearchingForServers = isSearching;
                    UpdateModerator.Signal();
                }));

            watchers.Add(Store
                .Select(state =>
                    {
                        // True only for a non-null cache entry whose DiscoveryState is Available.
                        // A missing id, a null entry or any other discovery state all map to
                        // false.
                        if(state.Browse.MediaEndpointCache.TryGetValue(mediaEndpointId, out var mediaEndpointState) && mediaEndpointState != null)
                        {
                            return mediaEndpointState.DiscoveryState == Browse.Store.EMediaEndpointDiscoveryState.Available;
                        }
                        return false;
                })
                .DistinctUntilChanged()
                .Subscribe(isAvailable => {
                    isMediaServerAvailable = isAvailable;
                    UpdateModerator.Signal();
                }));
        }
    }
}
