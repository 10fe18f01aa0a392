/*
 * Shared base for solution factories: it holds the current problem and publishes header and
 * solution-list updates as observables. A problem change signals a moderator, which later calls
 * UpdateSolutionsInternal. That method asks the subclass for a new (header, solutions) pair and
 * publishes each part that is not null. Subclass watchers are collected in one CompositeDisposable
 * and released with the factory.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

using bravarex.Core.Browse.ViewModels.ProblemSolutions;

using meldaTo;

using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    internal abstract class SolutionFactoryBase : ISolutionFactory
    {
        /// <summary>
        /// A single shared empty list, used both as the first value of the solutions stream and as
        /// the reset value.
        /// </summary>
        internal static readonly IReadOnlyList<ISolutionViewModel> kEmptySolutionList = new ISolutionViewModel[] { };

        private const uint kModeratorTimeout = 100;
        private const uint kModeratorSignalCutoff = 5;

        private readonly CompositeDisposable watchers;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Built with the two constants and UpdateSolutionsInternal as its callback, so Signal
        /// calls pass through it before an update runs.
        /// </summary>
        private readonly ModeratorWaitUntilQuietUnless updateModerator;
        private readonly BehaviorSubject<HeaderUpdateInformation> observableHeaderInformation;
        private readonly BehaviorSubject<IReadOnlyList<ISolutionViewModel>> observableSolutions;

        public SolutionFactoryBase(
            ILog log,
            Redux.IStore<AppState> store,
            ILocalisedTextProvider textProvider,
            IProblemSolutionsSupportingViewModel hostViewModel)
        {
            this.Log = log;
            this.Store = store;
            this.TextProvider = textProvider;
            this.HostViewModel = hostViewModel;
            this.CurrentProblem = EProblemType.None;
            this.SolutionViewModelFactory = new SolutionViewModelFactory(this.HostViewModel, this.TextProvider, this.Store);

            // Both streams start with empty values, so a subscriber gets an empty header and an
            // empty list before any update.
            this.observableHeaderInformation = new BehaviorSubject<HeaderUpdateInformation>(HeaderUpdateInformation.Empty);
            this.observableSolutions = new BehaviorSubject<IReadOnlyList<ISolutionViewModel>>(kEmptySolutionList);

            this.disposeHandler = new DisposeHandler();

            this.updateModerator = new ModeratorWaitUntilQuietUnless(kModeratorTimeout, kModeratorSignalCutoff,
                this.UpdateSolutionsInternal);

            this.watchers = new CompositeDisposable();
        }

        public IObservable<HeaderUpdateInformation> HeaderInformation => this.observableHeaderInformation;
        public IObservable<IReadOnlyList<ISolutionViewModel>> Solutions => this.observableSolutions;

        public void OnProblemEncountered(EProblemType problemType)
        {
            // A repeated report of the same problem does not signal the moderator. CurrentProblem
            // starts as None, so a first report of None does nothing.
            if (this.CurrentProblem == problemType)
            {
                return;
            }

            this.CurrentProblem = problemType;
            this.updateModerator.Signal();
        }

        protected ILog Log { get; }
        protected Redux.IStore<AppState> Store { get; }
        protected ILocalisedTextProvider TextProvider { get; }
        protected IProblemSolutionsSupportingViewModel HostViewModel { get; }
        protected SolutionViewModelFactory SolutionViewModelFactory { get; }

        protected EProblemType CurrentProblem { get; private set; }
        protected IModerator UpdateModerator => this.updateModerator;

        /// <summary>
        /// A null in either slot of the returned tuple leaves that stream's last value unchanged.
        /// </summary>
        protected abstract (HeaderUpdateInformation?, IReadOnlyList<ISolutionViewModel>?) UpdateSolutions();
        protected abstract void CreateWatchers(CompositeDisposable disposable);

        /// <summary>
        /// The constructor does not call CreateWatchers. Watchers are added only when this runs,
        /// and they are disposed along with the factory.
        /// </summary>
        protected void ConfigureWatchers()
        {
            this.CreateWatchers(this.watchers);
        }

        private void UpdateSolutionsInternal()
        {
            // The subclass computes the update outside the dispose guard. Only the publishing step
            // below is skipped after disposal.
            var (headerUpdate, solutions) = this.UpdateSolutions();

            // Guards against a moderator callback that arrives after Dispose, since OnNext on a
            // disposed BehaviorSubject throws ObjectDisposedException.
            this.disposeHandler.WhenNotDisposed(() =>
            {
                if (headerUpdate != null)
                    this.observableHeaderInformation.OnNext(headerUpdate);

                if (solutions != null)
                    this.observableSolutions.OnNext(solutions);
            });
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
                // The dispose handler is marked first, so pending publishes stop before the
                // moderator, the watchers and finally the subjects are disposed.
                this.disposeHandler.Dispose();
                this.updateModerator.Dispose();
                this.watchers.Dispose();

                this.observableSolutions.Dispose();
                this.observableHeaderInformation.Dispose();
            }
        }

        /// <summary>
        /// Both values are non-null, so returning this resets the header and the solutions to empty
        /// instead of leaving them unchanged.
        /// </summary>
        protected static (HeaderUpdateInformation?, IReadOnlyList<ISolutionViewModel>?) UpdateOnNoError()
        {
            return (HeaderUpdateInformation.Empty, kEmptySolutionList);
        }
    }
}
