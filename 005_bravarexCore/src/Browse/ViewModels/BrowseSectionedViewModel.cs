/*
 * Turns each item of the current virtual snapshot into a section view model and keeps Sections in
 * step with it. UpdateSnapshot subscribes to the snapshot's CollectionChanged events. Replace
 * rebuilds straight away, while Reset either rebuilds through a guard or empties the list. Every
 * rebuild is swapped in on the main thread, where outgoing sections are unhooked and disposed. The
 * filter term is pushed to all live sections, and section property changes are relayed as
 * SupportsContentFiltering and can-execute updates.
 */
using Core.Common.Notifications;
using bravarex.Core.Common;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Support;
using bravarex.Core.Support.Extensions;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace bravarex.Core.Browse.ViewModels
{
    public abstract class BrowseListOrMatchSectionedViewModelBase<TVMParams> : EndpointViewModel<TVMParams>, ISectionedViewModel
        where TVMParams : class, IEndpointViewModelParams
    {
        /// <summary>
        /// Gates deferred rebuilds so none run once this view model has been disposed.
        /// </summary>
        private readonly DisposeHandler disposeHandler = new();
        private readonly ObservableItemCollection<ISectionViewModel> sectionCollection = new();
        /// <summary>
        /// Subscription to the current snapshot's change events; it is replaced on every
        /// UpdateSnapshot so only one snapshot feeds the sections at a time.
        /// </summary>
        private IDisposable snapshotSubscription;
        private IObservable<NotifyCollectionChangedEventArgs> snapshotObservable;
        private string filterTerm;

        public IMvxCommand CommandEngageFilterMode { get; }
        public IMvxCommand CommandShowFeatureDisabledMessage { get; }
        /// <summary>
        /// Defaults to Filter mode; subclasses may change it.
        /// </summary>
        public ESearchBarMode SearchBarMode { get; protected set; } = ESearchBarMode.Filter;
        public string SearchBarText { get; protected set; }

        public BrowseListOrMatchSectionedViewModelBase()
        {
            SearchBarText = textProvider.Text("Filter.All", "filter all");

            // Can only execute while at least one section supports content filtering; with no
            // sections it stays disabled.
            CommandEngageFilterMode = new MvxCommand(() =>
            {
                FilterModeActive = true;
            }, () => SupportsContentFiltering);

            CommandShowFeatureDisabledMessage = new MvxCommand(() =>
            {
                var message = textProvider.Text("Feature.Disabled.Sectioned", 
                    "All item counts exceed the maximum amount supported by this feature.");
                // The store is handed over as a lambda rather than as a value.
                var builder = new NotificationBuilder(this, message, ENotificationDuration.
                    Extended, () => store, ENotificationPriority.Info, ENotificationOptions.None);

                Mvx.IoCProvider.Resolve<INotificationManager>().ShowNotification(builder.Build());
            });
        }
        /// <summary>
        /// Has no backing field of its own, so DidMoveToState must raise its change notification by
        /// name.
        /// </summary>
        public EEndpointViewModelState ViewModelState 
        {
            get { return EndpointViewModelState; }
        }
        public ObservableItemCollection<ISectionViewModel> Sections { get { return sectionCollection; } }

        /// <summary>
        /// Calls the base first, then drops the old subscription so a replaced snapshot stops
        /// driving sections. A null snapshot subscribes to nothing and leaves the existing sections
        /// untouched rather than clearing them.
        /// </summary>
        protected override void UpdateSnapshot(IVirtualSnapshot<IMediaDatum> snapshot, IEnumerable<uint> alphamap)
        {
            base.UpdateSnapshot(snapshot, alphamap);
            snapshotSubscription?.Dispose();
            if (snapshot != null)
            {
                snapshotObservable = Observable
                    .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => snapshot.CollectionChanged += h,
                        h => snapshot.CollectionChanged -= h)
                    .Select(s => s.EventArgs);

                // Only later changes arrive through this subscription, so the next call builds the
                // initial sections.
                snapshotSubscription = snapshotObservable.Subscribe(OnSnapshotContentsChanged);
                TriggerUpdateOfSectionsOnSnapshotChange(snapshot);
            }
        }

        public string FilterTerm
        {
            get => filterTerm;
            set
            {
                // Sections are only updated when the term really changes; new sections receive
                // the current term when they are built.
                if (SetProperty(ref filterTerm, value))
                {
                    foreach (var section in Sections)
                    {
                        section.FilterTerm = value;
                    }
                }
            }
        }

        protected internal override void DidMoveToState(EEndpointViewModelState newState, string statusMessage)
        {
            base.DidMoveToState(newState, statusMessage);
            
            this.RaisePropertyChanged("ViewModelState");
        }

        /// <summary>
        /// Rebuilds the whole section list from the snapshot on the calling thread, then hands the
        /// list to the main thread. If Snapshot is null, the lifted comparison is false, the loop
        /// never runs and an empty list is applied.
        /// </summary>
        private void UpdateSections()
        {
            var newSections = new List<ISectionViewModel>();
            var mediaEndpointSubType = this.GetEndpointTypes().Item2;
            for (var i = 0; i < Snapshot?.Count; ++i)
            {
                var datum = Snapshot[i];
                // Null items are logged and skipped, so a snapshot of 3 with item 1 null yields 2
                // sections.
                if (datum == null)
                {
                    log.Write($"Section datum was null for section {i}");
                    continue;
                }

                _ = datum.IsExpandableTo(tagManager.Audio.Track);
                // A special section type keyed on the datum's ID wins; otherwise the type is
                // derived from the datum's type tag IDs.
                if (!SectionContentTypeLookup.TryGetSpecialSectionTypeFromDatumID(mediaEndpointSubType, datum, out var contentType))
                {
                    contentType = SectionContentTypeLookup.GetContentTypeFromTypeTagIds
                    (mediaEndpointSubType, datum.Type.Select(type => type.Id), false);
                }

                // The section title comes from the datum's container title tag, and the route
                // segment is left empty.
                var sectionVMParams =
                    new BrowseSectionViewModelParams
                        (SourceHandler, string.Empty, Parameters.MediaEndpointId, datum[tagManager.Container.Title].Value, contentType, false, datum, true, false, false);

                var sectionVM = new BrowseSectionViewModel();
                ((MvvmCross.ViewModels.MvxNotifyPropertyChanged)sectionVM).PropertyChanged += SectionViewModelPropertyChanged;

                sectionVM.Prepare(sectionVMParams);
                ((ISectionViewModel)sectionVM).FilterTerm = filterTerm;

                newSections.Add(sectionVM);
            }

            this.InvokeOnMainThread(() => SetNewSections(newSections));
        }

        private void TriggerUpdateOfSectionsOnSnapshotChange(IVirtualSnapshot<IMediaDatum> snapshot)
        {
            // snapshot checked here to ensure that if the snapshot (which inherits from Collection) is cleared, that update isn't actioned.
            disposeHandler.WhenNotDisposed((Action)(() =>
            {
                // A snapshot whose first item is null triggers no rebuild at all, even if later
                // items are present.
                if (snapshot.Count > 0 && snapshot[0] != null)
                {
                    UpdateSections();
                }
            }));
        }

        private void OnSnapshotContentsChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            switch (eventArgs.Action)
            {
                // Replace rebuilds without the first-item guard, so null items are simply skipped
                // in UpdateSections.
                case NotifyCollectionChangedAction.Replace:
                    UpdateSections();
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset that leaves items goes through the guarded rebuild; a Reset that
                    // leaves no items, or no snapshot, clears every section on the main thread.
                    if (Snapshot?.Count > 0)
                    {
                        TriggerUpdateOfSectionsOnSnapshotChange(Snapshot);
                        break;
                    }
                    this.InvokeOnMainThread(() => SetNewSections(Array.Empty<ISectionViewModel>()));
                    break;
                default:
                    // Add, Remove and Move fail this assertion and leave the sections unchanged.
                    Do.Assert(false, "BrowseListMatchSectionedViewModel only handles the RESET / REPLACE actions from VirtualSnapshot.");
                    break;
            }
        }

        private void SetNewSections(IReadOnlyList<ISectionViewModel> newSections)
        {
            // The old sections are copied before the collection is cleared so they can still be
            // unhooked and disposed afterwards.
            var currentSections = Sections != null ? new List<ISectionViewModel>(Sections) : new List<ISectionViewModel>();

            // Clearing and refilling inside one PerformUpdates batch.
            sectionCollection.PerformUpdates(collection =>
            {
                collection.Clear();
                collection.AddRange(newSections);
            });

            // Subclasses see the outgoing sections here before they are disposed below.
            OnSectionsChanged(currentSections, newSections);

            foreach (var oldSection in currentSections)
            {
                oldSection.PropertyChanged -= SectionViewModelPropertyChanged;
                oldSection.Dispose();
            }

            // Whether filtering is supported depends on the new set of sections, so bindings are
            // told to re-read it.
            this.RaisePropertyChanged(nameof(SupportsContentFiltering));
        }

        protected virtual void OnSectionsChanged(IReadOnlyList<ISectionViewModel> outgoingSections, IReadOnlyList<ISectionViewModel> incomingSections)
        {
        }

        /// <summary>
        /// Does nothing for a section not in the collection; otherwise it removes it, reports it as
        /// outgoing with nothing incoming, and disposes it.
        /// </summary>
        protected void RemoveSection(ISectionViewModel sectionToRemove)
        {
            if(!sectionCollection.Contains(sectionToRemove))
            {
                return;
            }
            sectionCollection.Remove(sectionToRemove);
            OnSectionsChanged([sectionToRemove], []);
            sectionToRemove.Dispose();

        }

        /// <summary>
        /// False when there are no sections.
        /// </summary>
        public bool SupportsContentFiltering
        {
            get =>  Sections?.Any(s => s.SupportsContentFiltering) ?? false;
        }

        private void SectionViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SupportsContentFiltering))
            {
                this.RaisePropertyChanged(nameof(SupportsContentFiltering));
            }
            // A section reporting a change under this name makes the filter command re-query
            // whether it can execute.
            if (e.PropertyName == nameof(CanPerformContentFiltering))
            {
                CommandEngageFilterMode?.RaiseCanExecuteChanged();
            }
        }

        

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // disposeHandler.Dispose runs only on the first call, which also stops any queued
                // section rebuild from acting later.
                disposeHandler.WhenNotDisposed(() =>
                {
                    disposeHandler.Dispose();
                });
                snapshotSubscription?.Dispose();
                snapshotSubscription = null;

                if (sectionCollection != null)
                {
                    foreach (var section in sectionCollection)
                    {
                        section.Dispose();
                    }
                }
                // Clearing after disposal means a later SetNewSections will not dispose these
                // sections a second time.
                sectionCollection.Clear();
            }

            base.Dispose(disposing);
        }
    }

    public class BrowseSectionedViewModel : BrowseListOrMatchSectionedViewModelBase<BrowseEndpointViewModelParams>
    {
        public BrowseSectionedViewModel() : base()
        {
            
        }
    }
}
