/*
 * Builds the header and solutions shown when radio presets cannot be read. It works from the
 * current problem type and three flags mirrored from the Redux store: whether rooms are being
 * searched for, whether the current room is available, and whether presets report Available. The
 * constructor calls ConfigureWatchers, and CreateWatchers subscribes to the store and to a
 * CurrentRoomAvailabilityWatcher, each subscription storing its flag and signalling
 * UpdateModerator. UpdateSolutions dispatches on CurrentProblem, and the unavailable branch checks
 * searching, then room absence, then disabled presets, in that order.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using CyreTro.Os.App;

using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.House;
using bravarex.Core.House.ViewModels;

using meldaTo;

using Redux;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions.SolutionFactories
{
    internal class RadioPresetSolutionFactory : SolutionFactoryBase
    {
        private bool isSearchingForRooms;
        private bool isRadioPresetsEnabled;
        private bool isCurrentRoomAvailable;

        public RadioPresetSolutionFactory(ILog log, IStore<AppState> store, ILocalisedTextProvider textProvider, IProblemSolutionsSupportingViewModel hostViewModel)
            : base(log, store, textProvider, hostViewModel)
        {
            ConfigureWatchers();
        }

        protected override (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateSolutions()
        {
            // Unlisted problem types return a null header and a null list.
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
            var description = TextProvider.Text("Problem.Error.RadioPresets", "Failed to read presets from your music system.");
            return SolutionViewModelFactory.CreateForRetryCase(description);
        }

        /// <summary>
        /// The flags are read once into locals. Searching is checked first, then room absence, then
        /// presets being disabled on an available room. Any other combination returns the empty
        /// header and kEmptySolutionList. For example, not searching, with the room available and a
        /// status other than Available, gives the disabled header with the TorneLio solution alone.
        /// </summary>
        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnUnavailable()
        {
            var headerUpdate = HeaderUpdateInformation.Empty;
            IReadOnlyList<ISolutionViewModel> solutions = kEmptySolutionList;

            var isSearching = isSearchingForRooms;
            var isAvailable = isCurrentRoomAvailable;
            var isEnabled = isRadioPresetsEnabled;
            if (isSearching)
            {
                var description = TextProvider.Text("Problem.Discovery.MusicSystem.Wait", "Searching for your music system...");
                (headerUpdate, solutions) = SolutionViewModelFactory.CreateForDiscoveryWaitingCase(description);
            }
            else if (!isSearching && !isAvailable)
            {
                headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Discovery.MusicSystem.NotFound", "Failed to find your music system"), "", "", false);
                solutions = new List<ISolutionViewModel>
                {
                    SolutionViewModelFactory.CreateConnectionSolution("Solution.Connection.Description", "Solution.Connection.Action"),
                    SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action"),
                };
            }
            else if (isAvailable && !isEnabled)
            {
                headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.RadioPresets.Disabled", "Radio presents not enabled on this system"), "", "", false);
                solutions = new List<ISolutionViewModel>
                {
                    SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action"),
                };
            }

            return (headerUpdate, solutions);
        }

        protected override void CreateWatchers(CompositeDisposable watchers)
        {
            // This watcher has no DistinctUntilChanged and compares with the previous value by
            // hand, so only a real change signals. Because the field starts false, an initial
            // false from the store does not signal.
            watchers.Add(Store
                .Select(state => state.House.IsSearchingForRooms)
                .Subscribe(isSearching => {
                        var wasSearching = isSearchingForRooms;
                        isSearchingForRooms = isSearching;
                        if(wasSearching != isSearchingForRooms)
                        {
                            UpdateModerator.Signal();
                        }
                    }));

            // Availability comes from this watcher rather than from a store selector. Equal
            // consecutive values are dropped before the flag is stored and signalled.
            var availabilityWatcher = new CurrentRoomAvailabilityWatcher(Store);
            watchers.Add(availabilityWatcher
                .WhenRoomAvailabilityChanges
                .DistinctUntilChanged()
                .Subscribe(currentRoomAvailable => {
                    isCurrentRoomAvailable = currentRoomAvailable;
                    UpdateModerator.Signal();
                }));

            watchers.Add(Store
                .Select(state =>  state.Browse.RadioPresetsState.CurrentStatus)
                .DistinctUntilChanged()
                .Subscribe(currentStatus => {
                    // Every status other than Available counts as disabled.
                    isRadioPresetsEnabled = currentStatus == ERadioPresetStatus.Available;
                    UpdateModerator.Signal();
                }));
        }
    }
}
