/*
 * The hint shown for the cloud playlists is chosen from CurrentProblem. An endpoint error offers
 * retry, an unavailable endpoint depends on the sign-in state, and no problem defers to
 * UpdateOnNoError. The sign-in state comes from a store watcher that records whether the account
 * access token is non-empty and signals UpdateModerator on each change.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using bravarex.Core.Settings;
using CyreTro.Os.App;
using meldaTo;
using Redux;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions.SolutionFactories
{
    /// <summary>
    /// Picks hints for the cloud playlists: they need a signed-in account, so an unavailable
    /// endpoint without an account token offers the sign-in.
    /// </summary>
    internal class CloudPlaylistSolutionFactory : SolutionFactoryBase
    {
        /// <summary>
        /// This is false until the watcher delivers its first value.
        /// </summary>
        private bool isLoggedIn;

        public CloudPlaylistSolutionFactory(ILog log, IStore<AppState> store, ILocalisedTextProvider textProvider, IProblemSolutionsSupportingViewModel hostViewModel)
            : base(log, store, textProvider, hostViewModel)
        {
            ConfigureWatchers();
        }

        protected override (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateSolutions()
        {
            switch (CurrentProblem)
            {
                case EProblemType.EndpointError:
                    // The retry hint is built without the network hint and tags any report with
                    // the playlists error tag.
                    return SolutionViewModelFactory.CreateForRetryCase(TextProvider.Text("Problem.Error.CloudPlaylists", "Failed to read your playlists."), false, "[MEP~Playlists~Error]");
                case EProblemType.EndpointUnavailable: return UpdateOnUnavailable();
                case EProblemType.None: return UpdateOnNoError();
            }
            // A problem type not listed above yields no header and no solutions.
            return (null, null);
        }

        private (HeaderUpdateInformation, IReadOnlyList<ISolutionViewModel>) UpdateOnUnavailable()
        {
            // When the account is signed in but the endpoint is still unavailable, there is no
            // sign-in to offer, so the header is empty and the list has no solutions.
            if (isLoggedIn)
            {
                return (HeaderUpdateInformation.Empty, kEmptySolutionList);
            }

            // The header has no subtext and no icon, and the spinner is off.
            var headerUpdate = new HeaderUpdateInformation(TextProvider.Text("Problem.Auth.CloudPlaylists", "You must login to your account before you can use your playlists."), "", "", false);
            var solutions = new List<ISolutionViewModel>
            {
                SolutionViewModel.WithAction(TextProvider.Text("Solution.Auth.CloudPlaylists.Action", "Login"), () =>
                    SettingsNavigationHandler.NavigateToLinnAccountLoginProblemSolution(HostViewModel.NavigationService)),
                SolutionViewModelFactory.CreateTorneLioSolution("Solution.TorneLio.Description", "Solution.TorneLio.Action", "[MEP~Playlists~Login]"),
            };
            return (headerUpdate, solutions);
        }

        protected override void CreateWatchers(CompositeDisposable watchers)
        {
            // DistinctUntilChanged means only sign-in and sign-out trigger the signal. A token
            // that changes from one non-empty value to another emits nothing.
            watchers.Add(Store
                .Select(state => !string.IsNullOrEmpty(state.Account.LinnAccount.AccessToken))
                .DistinctUntilChanged()
                .Subscribe(loggedIn => {
                    isLoggedIn = loggedIn;
                    UpdateModerator.Signal();
                }));
        }
    }
}
