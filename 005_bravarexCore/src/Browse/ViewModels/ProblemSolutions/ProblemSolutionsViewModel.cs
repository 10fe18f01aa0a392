/*
 * Shows a problem header and a list of suggested solutions for the host's media endpoint. The
 * constructor picks one solution factory from the endpoint id, then subscribes to the factory's
 * header and solution streams and copies each value into bindable properties. Reported problems go
 * straight to the factory, and the factory later pushes new header and solution values back
 * through those subscriptions. Dispose ends both subscriptions before disposing the factory.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels.ProblemSolutions.SolutionFactories;
using bravarex.Core.Common.ViewModels;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

using meldaTo;

using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    public class ProblemSolutionsViewModel : MvxViewModel, IUpdateableProblemSolutionViewModel
    {
        private readonly ILog log;
        private readonly Redux.IStore<AppState> store;

        private readonly IDisposable headerWatcher;
        private readonly IDisposable solutionWatcher;

        private readonly ISolutionFactory solutionFactory;

        private readonly ILocalisedTextProvider textProvider;
        private readonly IProblemSolutionsSupportingViewModel hostViewModel;

        private bool hasSpinner;

        private string? problemIcon;
        private string? problemHeader;
        private string? problemSubtext;

        private IReadOnlyList<ISolutionViewModel>? solutions;

        public ProblemSolutionsViewModel(
            IProblemSolutionsSupportingViewModel hostViewModel,
            Redux.IStore<AppState> store,
            ILog log,
            ILocalisedTextProvider textProvider)
        {
            this.log = log;
            this.store = store;
            this.textProvider = textProvider;
            this.hostViewModel = hostViewModel;
            // Runs after every field it reads is assigned, because the factory is built from log,
            // store, textProvider and hostViewModel, and MediaEndpointId reads hostViewModel.
            this.solutionFactory = this.CreateSolutionFactoryFor(this.MediaEndpointId);

            // If the factory's streams are BehaviorSubjects, as in SolutionFactoryBase,
            // subscribing delivers the current value at once, so the header properties are filled
            // before the constructor returns.
            this.headerWatcher = this.solutionFactory.HeaderInformation.Subscribe((headerInfo) =>
            {
                // An exception while applying a header update is logged here, so it does not reach
                // the observable.
                try
                {
                    this.ProblemHeader = headerInfo.Header;
                    this.ProblemSubtext = headerInfo.Subtext;
                    this.ProblemIcon = headerInfo.ProblemIcon;
                    this.HasSpinner = headerInfo.ShowSpinner ;
                }
                catch (Exception ex)
                {
                    this.log.With(nameof(ProblemSolutionsViewModel), "Header Subscription").Write("Failed", ex);
                }
            });

            this.solutionWatcher = this.solutionFactory.Solutions.Subscribe((newSolutions) =>
            {
                this.Solutions = newSolutions;
            });

            this.CommandNavigateRoot = new MvxCommand(() =>
            {
                // Takes the host back to its root view, passing the host's own source handler.
                this.hostViewModel.NavigationService.NavigateRoot(this.hostViewModel.SourceHandler);
            });
        }

        /// <summary>
        /// HasIcon and HasSubtext have no backing field, so the ProblemIcon and ProblemSubtext
        /// setters raise their change notifications.
        /// </summary>
        public bool HasIcon => !string.IsNullOrEmpty(this.ProblemIcon);
        public bool HasSubtext => !string.IsNullOrEmpty(this.ProblemSubtext);

        public string? ProblemHeader
        {
            get => this.problemHeader;
            private set => this.SetProperty(ref this.problemHeader, value);
        }

        public string? ProblemIcon
        {
            get => this.problemIcon;
            private set
            {
                // SetProperty returns true only when the value actually changed, so HasIcon is
                // re-announced only on a real change.
                if (this.SetProperty(ref this.problemIcon, value))
                    this.RaisePropertyChanged(nameof(this.HasIcon));
            }
        }

        public bool HasSpinner
        {
            get => this.hasSpinner;
            private set => this.SetProperty(ref this.hasSpinner, value);
        }

        public string? ProblemSubtext
        {
            get => this.problemSubtext;
            private set
            {
                if (this.SetProperty(ref this.problemSubtext, value))
                    this.RaisePropertyChanged(nameof(this.HasSubtext));
            }
        }

        public IReadOnlyList<ISolutionViewModel>? Solutions
        {
            get => this.solutions;
            private set => this.SetProperty(ref this.solutions, value);
        }

        public string MediaEndpointId => this.hostViewModel.MediaEndpointId;
        public IMvxCommand CommandNavigateRoot { get; }

        /// <summary>
        /// Only the problem type is passed on, and the factory decides whether it differs from the
        /// current problem.
        /// </summary>
        public void OnProblemEncountered(EProblemType problem, string? problemText = null)
        {
            this.solutionFactory.OnProblemEncountered(problem);
        }

        /// <summary>
        /// The factory is chosen in this order: "radio" gets radio presets, the cloud playlist id
        /// gets cloud playlists, an id missing from the store's endpoint cache gets a
        /// streaming-service factory, a cached Music endpoint gets a media-server factory, and any
        /// other cached type falls back to streaming service.
        /// </summary>
        private ISolutionFactory CreateSolutionFactoryFor(string mediaEndpointId)
        {
            switch (mediaEndpointId)
            {
                case "radio":
                    return new RadioPresetSolutionFactory(this.log, this.store, this.textProvider, this.hostViewModel);
                case global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId:
                    return new CloudPlaylistSolutionFactory(this.log, this.store, this.textProvider, this.hostViewModel);
            }

            // Reads the store state once, so a later change to the cache never switches the
            // factory.
            if (this.store.GetState().Browse.MediaEndpointCache.TryGetValue(
                mediaEndpointId,
                out var endpoint) == false)
            {
                return new StreamingServiceSolutionFactory(
                    this.log,
                    this.store,
                    this.textProvider,
                    this.hostViewModel,
                    mediaEndpointId);
            }

            return endpoint.Type == EMediaEndpointType.Music
                ? new MediaServerSolutionFactory(
                    this.log,
                    this.store,
                    this.textProvider,
                    this.hostViewModel,
                    mediaEndpointId)
                : new StreamingServiceSolutionFactory(
                    this.log,
                    this.store,
                    this.textProvider,
                    this.hostViewModel,
                    mediaEndpointId);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriptions end before the factory is disposed, so teardown inside the
                // factory cannot call back into this view model.
                this.headerWatcher.Dispose();
                this.solutionWatcher.Dispose();
                this.solutionFactory.Dispose();
            }
        }
    }
}
