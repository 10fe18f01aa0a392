using System;
using System.Collections.Generic;

using MvvmCross;

using meldaTo;
using CyreTro.Os.App;

using bravarex.Core.Common.Snapshots;

namespace bravarex.Core.Common.ViewModels
{
    /// <summary>
    /// Provides properties and methods to listen to, and respond to
    /// <see cref="IVirtualSnapshot{T}"/> events correctly.
    /// </summary>
    /// <typeparam name="T">The view-model's snapshot type</typeparam>
    /// <typeparam name="TVMParams">The view-model's initialisation parameters' type</typeparam>
    public abstract class SnapshotViewModel<T, TVMParams> : BravarexViewModelBase<TVMParams>, ISnapshotViewModel<T>
        where TVMParams : class, IBravarexViewModelParams
    {
        public const int kIndexListThreshold     = 20;
        public const uint kMaxSectionContentSize = 50;

        private const uint kDefaultSnapshotSize = uint.MaxValue;

        protected readonly ILocalisedTextProvider localeProvider;
        private readonly IWatchableThread thread;
        private readonly IViewModelStateComponent<ESnapshotViewModelState> viewModelState;

        private bool hasIndexList;
        private uint maxSnapshotSize;
        private IVirtualSnapshot<T> snapshot;
        private IReadOnlyList<uint> indexList;

        #region Constructor

        public SnapshotViewModel() : base()
        {
            thread = Mvx.IoCProvider.Resolve<IWatchableThread>();
            localeProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

            // uint.MaxValue by default; SetMaxSnapshotSize only takes effect for watchers created
            // after the call, since the value is copied into the configuration.
            maxSnapshotSize = kDefaultSnapshotSize;
            viewModelState = new ViewModelStateComponent<ESnapshotViewModelState>(ESnapshotViewModelState.Initial, DidMoveToState);
        }

        #endregion Constructor

        #region Properties

        public abstract string SourceId { get; }

        protected internal ESnapshotViewModelState SnapshotViewModelState => viewModelState.CurrentState;

        /// <remarks>
        /// This is virtual because some snapshot view models (such as for audio inputs)
        /// do not generate snapshots unless the preasmp is available.
        /// </remarks>
        public virtual bool HasIndexList
        {
            get => hasIndexList;
            protected set => this.SetProperty(ref hasIndexList, value);
        }
        public int SnapshotCount => Snapshot?.Count ?? 0;

        /// <summary>
        /// An enumerable listing the first index of each alphabetised group.
        /// 
        /// The returned enumerable is 0-indexed, and the returned indexes will
        /// never be greater than <see cref="Snapshot"/>'s count.
        /// 
        /// May be <c>null</c>.
        /// </summary>
        public IReadOnlyList<uint> IndexList
        {
            get => indexList;
            private set => this.SetProperty(ref indexList, value);
        }

        public IVirtualSnapshot<T> Snapshot
        {
            get => snapshot;
            private set => this.SetProperty(ref snapshot, value);
        }

        protected uint MaxSnapshotSize => maxSnapshotSize;

        #endregion Properties

        #region Overridable Methods

        #region CreateSnapshotWatcher

        /// <summary>
        /// Uses the item's own Equals, so a null item throws here unless a subclass overrides this
        /// comparison.
        /// </summary>
        protected virtual bool CompareSnapshotItems(T x, T y) => x.Equals(y);

        /// <summary>
        /// <para>The implementation function within which a 
        /// <see cref="SnapshotWatcher{T}"/> is created.
        /// Automatically calls <see cref="UpdateSnapshot(IVirtualSnapshot{T}, IEnumerable{uint})"/>
        /// to capture updated snapshots and alphamaps.</para>
        /// 
        /// Consumers can override this function to, for example, maintain control
        /// over the <see cref="SnapshotWatcher{T}"/>'s lifetime.
        /// </summary>
        /// <param name="useSnapshotChangeDetection">
        /// Enables <see cref="IVirtualSnapshot{T}"/> change detection.
        /// Change detection allows the <see cref="SnapshotWatcher{T}"/> to only emit snapshot 
        /// when a change has been detected; if set to <c>false</c>, <see cref="SnapshotWatcher{T}"/>
        /// emits its snapshot on every operation.
        /// </param>
        protected virtual ISnapshotWatcher<T> CreateSnapshotWatcher()
            => CreateSnapshotWatcher(true);
        protected virtual ISnapshotWatcher<T> CreateSnapshotWatcher(bool useSnapshotChangeDetection)
            => CreateSnapshotWatcher(new VirtualSnapshotConfiguration
            {
                ErrorCallback = HandleSnapshotError,
                MaxSnapshotSize = maxSnapshotSize,
                UseChangeDetection = useSnapshotChangeDetection
            });
        internal virtual ISnapshotWatcher<T> CreateSnapshotWatcher(VirtualSnapshotConfiguration snapshotConfiguration)
            => new SnapshotWatcher<T>(CompareSnapshotItems, thread, UpdateSnapshot, CreateDefaultItem, snapshotConfiguration);

        /// <returns>
        /// The generic class' default constructed item. If the generic is nullable, returns
        /// <c>default</c>.
        /// </returns>
        protected virtual T CreateDefaultItem() => default(T);

        #endregion CreateSnapshotWatcher

        #endregion Overridable Methods

        protected void SetMaxSnapshotSize(uint maxSnapshotSize)
            => this.maxSnapshotSize = maxSnapshotSize;

        /// <summary>
        /// Override to customise behaviour when updating <see cref="Snapshot"/>.
        /// 
        /// <see cref="IVirtualSnapshot{T}"/> is publicly immutable in consumers.
        /// 
        /// It is <b>strongly</b> recommended that consumers dispose the new
        /// snapshot within <see cref="Dispose(bool)" />.
        /// </summary>
        protected virtual void UpdateSnapshot(IVirtualSnapshot<T> newSnapshot, IEnumerable<uint> alphamap)
        {
            // IndexList and HasIndexList are set before Snapshot so that bindings reacting to the
            // Snapshot change already see the matching index list.
            IndexList = ConvertToIndexList(newSnapshot, alphamap);
            HasIndexList = IndexList != null;
            Snapshot = newSnapshot;
            // SnapshotCount has no setter, so its change must be raised by hand after Snapshot is
            // replaced.
            RaisePropertyChanged(nameof(SnapshotCount));

            // A null snapshot leaves the state unchanged; a non-null one moves to RevealEmpty at
            // count 0, otherwise to Reveal.
            if (Snapshot != null)
            {
                viewModelState.MoveToState(snapshot.Count == 0
                                            ? ESnapshotViewModelState.Empty
                                            : ESnapshotViewModelState.Contents);
            }
        }

        /// <summary>
        /// Resets the <see cref="ESnapshotViewModelState"/> to
        /// <see cref="ESnapshotViewModelState.Initial"/>.
        /// </summary>
        protected internal void ResetSnapshotViewModelState()
            => viewModelState.MoveToState(ESnapshotViewModelState.Initial, null);

        /// <summary>
        /// Moves the view-model's state to <see cref="ESnapshotViewModelState.Error"/>,
        /// with a localised generic error message.
        /// </summary>
        protected void HandleSnapshotError(Exception exception)
            => viewModelState.MoveToState(ESnapshotViewModelState.Error, localeProvider.Text("General.Error", "Oops! Something went wrong."));

        /// <summary>
        /// Override to react to state changes, for example
        /// performing actions when the view-model moved to <see cref="ESnapshotViewModelState.Reveal"/>.
        /// 
        /// A typical implementation is a logging and/or vibration feedback action
        /// when the <see cref="ISnapshotViewModel{T}"/> has been revealed and
        /// displayed properly.
        /// </summary>
        protected internal virtual void DidMoveToState(ESnapshotViewModelState newState, string errorMessage)
        {
        }

        #region Helpers

        private IReadOnlyList<uint> ConvertToIndexList(IVirtualSnapshot<T> newSnapshot, IEnumerable<uint> alphamap)
        {
            if (alphamap == null)
            {
                return null;
            }

            if (newSnapshot == null)
            {
                return null;
            }

            // This local shadows the public kIndexListThreshold of the same value, so changing one
            // does not change the other.
            const int kIndexListThreshold = 20;
            // Snapshots of 20 items or fewer get no index list, so HasIndexList becomes false even
            // when an alphamap was supplied.
            if (newSnapshot.Count <= kIndexListThreshold)
            {
                log.With("SnapshotViewModel", "UpdateSnapshot")
                   .Write($"Available AlphaMap is hidden because snapshot count of {newSnapshot.Count} <= minimum threshold of {kIndexListThreshold}");
                return null;
            }

            // Running start index of each group: alphamap {3, 5, 4} gives an index list {0, 3, 8}.
            uint index = 0;
            // Starts at the snapshot count, so an alphamap entry whose running total reaches the
            // count is pulled back by one and stays a valid 0-based index.
            int previousIndex = newSnapshot.Count;
            List<uint> indexList = new List<uint>();

            foreach (var x in alphamap)
            {
                // Prevent index overflow
                if (previousIndex > 0 && index == previousIndex)
                {
                    indexList.Add(index - 1);
                }
                else
                {
                    indexList.Add(index);
                }

                index += x;
            }

            return indexList;
        }
        #endregion Helpers

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes only the current snapshot; snapshots replaced earlier by UpdateSnapshot
                // are not disposed here.
                snapshot?.Dispose();
                snapshot = null;
            }

            base.Dispose(disposing);
        }
    }
}
