/*
 * These builders produce the hints shared by the solution factories. Each one wires its action to
 * the host view model: its retry command, or navigation through its navigation service. Text comes
 * from the localised provider by key. The report hint also writes its tag into the store before it
 * opens the report page.
 */
using System.Collections.Generic;
using bravarex.Core.Settings;
using bravarex.Core.Settings.TorneLio.Store;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    /// <summary>
    /// Builds the hints the solution factories share: retry, wait for discovery, check the network
    /// and report the problem.
    /// </summary>
    internal class SolutionViewModelFactory
    {
        private readonly IProblemSolutionsSupportingViewModel hostViewModel;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IStore<AppState> store;

        public SolutionViewModelFactory(IProblemSolutionsSupportingViewModel hostViewModel, ILocalisedTextProvider textProvider, IStore<AppState> store)
        {
            this.hostViewModel = hostViewModel;
            this.textProvider = textProvider;
            this.store = store;
        }

        /// <summary>
        /// The description becomes the header; retry comes first, the network hint only when asked
        /// for, and the report hint last.
        /// </summary>
        public (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) CreateForRetryCase(string description, bool includeConnectionSolution = false, string torneLioTag = null)
        {
            // The header carries only the description, with no subtext, no icon and no spinner.
            var header = new HeaderUpdateInformation(description, string.Empty, string.Empty, false);
            var solutions = new List<ISolutionViewModel>
            {
                SolutionViewModel.WithAction(textProvider.Text("Solution.Retry.Action", "Retry"), () => hostViewModel.CommandRetry.Execute()),
            };
            // For example, ("x", true, tag) gives retry, network and report hints, while the
            // defaults give only retry and report.
            if (includeConnectionSolution)
            {
                solutions.Add(CreateConnectionSolution("Solution.Connection.Description", "Solution.Connection.Action"));
            }
            // The tag is passed on as given, so a null tag is handled inside
            // CreateTorneLioSolution.
            solutions.Add(CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", torneLioTag));
            return (header, solutions);
        }

        public (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) CreateForDiscoveryWaitingCase(string description)
        {
            // Waiting for discovery turns the spinner on and returns the shared empty solution
            // list.
            return (new HeaderUpdateInformation(description, string.Empty, string.Empty, true), SolutionFactoryBase.kEmptySolutionList);
        }

        public ISolutionViewModel CreateConnectionSolution(string descriptionKey, string actionKey)
        {
            return SolutionViewModel.WithDescriptionAndAction(
                textProvider.Text(descriptionKey, "Check that your phone is on the same network as your music system."),
                textProvider.Text(actionKey, "Network settings"),
                () => SettingsNavigationHandler.NavigateToCurrentSubnet(hostViewModel.NavigationService));
        }

        /// <summary>
        /// The tag becomes the report's message prefix, so the report names where it came from.
        /// </summary>
        public ISolutionViewModel CreateTorneLioSolution(string descriptionKey, string actionKey, string torneLioTag = null)
        {
            return SolutionViewModel.WithDescriptionAndAction(
                textProvider.Text(descriptionKey, "Still having problems? Let us know."),
                textProvider.Text(actionKey, "Report a problem"),
                () =>
                {
                    // A null tag becomes an empty prefix. The prefix is dispatched before
                    // navigating, so it is already in the store when the report page opens.
                    store.Dispatch(new TorneLioSetMessagePrefix(torneLioTag ?? string.Empty));
                    SettingsNavigationHandler.NavigateToTorneLioProblemSolution(hostViewModel.NavigationService);
                });
        }
    }
}
