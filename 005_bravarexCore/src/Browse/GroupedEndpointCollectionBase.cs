using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;

namespace bravarex.Core.Browse
{
    /// <summary>
    /// Keeps the items of all four groups in one flat list. Each group is a contiguous slice that
    /// begins at its StartIndex and is sorted by title. UI positions also count one header row per
    /// group.
    /// </summary>
    internal abstract class GroupedEndpointCollectionBase : IGroupedEndpointCollection, IDisposable
    {

        private const int kNumberOfGroups = 4;
        private const int kInitialEntryCapacity = 16;  // No way to determine how many entries we'll have, chose 16

        protected readonly Action<Action> changeDispatcher;
        private readonly IReadOnlyList<EndpointGroup> groups;
        private readonly List<IMediaEndpointCellViewModel> viewModels;
        private readonly Subject<GroupedEndpointCollectionChangedEventArgs> observableChanged;

        public GroupedEndpointCollectionBase(Action<Action> changeDispatcher)
        {
            this.changeDispatcher = changeDispatcher;

            // This list sets the display order. The groupIndex passed to AddItemToGroup and
            // RemoveItemFromGroup is a position in it, so only 0 to 3 are valid.
            groups = new List<EndpointGroup>(kNumberOfGroups)
            {
                new EndpointGroup(EEndpointGroupType.Linn, 0),
                new EndpointGroup(EEndpointGroupType.InternetRadio, 1),
                new EndpointGroup(EEndpointGroupType.StreamingServices, 2),
                new EndpointGroup(EEndpointGroupType.MediaServers, 3)
            };

            viewModels = new List<IMediaEndpointCellViewModel>(kInitialEntryCapacity);
            observableChanged = new Subject<GroupedEndpointCollectionChangedEventArgs>();
        }
        public IReadOnlyList<EndpointGroup> Groups => groups;

        public IReadOnlyList<IMediaEndpointCellViewModel> ViewModels => viewModels;

        public IObservable<GroupedEndpointCollectionChangedEventArgs> OnCollectionChanged => observableChanged;

        public void AddItemToGroup(int groupIndex, IMediaEndpointCellViewModel item)
        {
            // Changes and their events run only inside the dispatcher, so the dispatcher decides
            // when and on which thread the list changes. A caller can't assume the item is present
            // on return.
            changeDispatcher(() => DoAddItemToGroup(groupIndex, item));
        }

        public void RemoveItemFromGroup(int groupIndex, IMediaEndpointCellViewModel item)
        {
            changeDispatcher(() => DoRemoveItemFromGroup(groupIndex, item));
        }

        private void DoAddItemToGroup(int groupIndex, IMediaEndpointCellViewModel item)
        {
            var itemTitle = item.Title;
            var group = groups[groupIndex];
            var idx = group.StartIndex;

            // Find position to insert new entry in the viewModels list by comparing alphabetically the
            // new entry title with other titles in the same group. We start at the beginning of the
            // group and increment our counter if our entry title is lower
            var indexWithinGroup = 0;
            // The scan covers only this group's slice. It stops at the first title that sorts
            // strictly after the new one, so an equal title goes after the existing ones.
            // string.CompareTo is culture-sensitive, and a null title on the new item throws.
            while (idx < group.StartIndex + group.EntryCount)
            {
                var entryTitle = ViewModels[idx].Title;
                if (itemTitle.CompareTo(entryTitle) < 0)
                {
                    break;
                }

                idx++;
                indexWithinGroup++;
            }
            var viewModelIndex = group.StartIndex + indexWithinGroup;
            viewModels.Insert(viewModelIndex, item);

            // Work out where entry should go in UI taking into consideration header entries for
            // each group. We do this by adding 1 for the group we're going to add the entry to and
            // we add 1 plus the entry count for any group preceding the group this entry is going
            // to be added to.
            var uiIndex = indexWithinGroup + 1;
            // Example: group 0 holds 3 entries and the item goes first into group 1. That gives 0
            // + 1 + (1 + 3) = 5, after header 0, its three rows and header 1.
            for (var i = 0; i < groupIndex; i++)
            {
                // Add one for the header UI entry for the group
                uiIndex++;
                uiIndex += groups[i].EntryCount;
            }

            // Then adjust start indices for all groups that follow the group we have added the entry to
            var groupVisibilityChanged = group.ItemAdded();
            // Every later group starts one further on, so the slices stay contiguous after the
            // insert.
            for (var i = groupIndex + 1; i < groups.Count; i++)
            {
                var newGroup = groups[i];
                groups[i].SetStartIndex(newGroup.StartIndex + 1);
            }

            NotifyItemAdded(groupIndex, viewModelIndex, indexWithinGroup, uiIndex, groupVisibilityChanged);
        }

        private void DoRemoveItemFromGroup(int groupIndex, IMediaEndpointCellViewModel item)
        {
            var group = groups[groupIndex];

            // Remove item from viewModels
            var viewModelIndex = viewModels.IndexOf(item);
            // An item that isn't in the list is ignored, with no events and no index changes.
            if (viewModelIndex == -1)
            {
                return;
            }

            viewModels.RemoveAt(viewModelIndex);

            // Index within group is the difference between the view model index and the group start index
            var indexWithinGroup = viewModelIndex - group.StartIndex;

            // Work out where entry was in UI. This should be indexWithinGroup plus one (for the header
            // entry) plus the entry count for any group that preceded it in the Groups list
            var uiIndex = indexWithinGroup + 1;
            for (var i = 0; i < groupIndex; i++)
            {
                uiIndex++;
                uiIndex += groups[i].EntryCount;
            }

            // Then adjust start indices for all groups that follow the group we have removed the entry from
            var groupVisibilityChanged = group.ItemRemoved();
            // Later groups start one earlier to close the gap left by the removed item.
            for (var i = groupIndex + 1; i < groups.Count; i++)
            {
                var newGroup = groups[i];
                groups[i].SetStartIndex(newGroup.StartIndex - 1);
            }

            NotifyItemRemoved(groupIndex, viewModelIndex, indexWithinGroup, uiIndex, groupVisibilityChanged);
        }

        private void NotifyItemAdded(int groupIndex, int viewModelIndex, int indexWithinGroup, int uiIndex, bool groupVisibilityChanged)
        {
            var effectiveUiIndex = uiIndex;

            // Send notifications
            if (groupVisibilityChanged)
            {
                // When ItemAdded reports a visibility change, GroupAdded goes out first at
                // uiIndex. The item's index then moves one further so it sits after that event's
                // position.
                var notifyGrouopChanged = new GroupedEndpointCollectionChangedEventArgs(GroupedEndpointCollectionChangedEventArgs.Action.GroupAdded,
                                                                                        groupIndex,
                                                                                        -1, -1,
                                                                                        uiIndex);
                observableChanged.OnNext(notifyGrouopChanged);

                // Account for the header entry
                effectiveUiIndex++;
            }
            var notifyEndpointAdded = new GroupedEndpointCollectionChangedEventArgs(GroupedEndpointCollectionChangedEventArgs.Action.ItemAdded,
                                                                                    groupIndex,
                                                                                    viewModelIndex,
                                                                                    indexWithinGroup,
                                                                                    effectiveUiIndex);
            observableChanged.OnNext(notifyEndpointAdded);
        }

        private void NotifyItemRemoved(int groupIndex, int viewModelIndex, int indexWithinGroup, int uiIndex, bool groupVisibilityChanged)
        {
            var effectiveUiIndex = uiIndex;

            // Send notifications
            var notifyEndpointAdded = new GroupedEndpointCollectionChangedEventArgs(GroupedEndpointCollectionChangedEventArgs.Action.ItemRemoved,
                                                                                    groupIndex,
                                                                                    viewModelIndex,
                                                                                    indexWithinGroup,
                                                                                    uiIndex);
            // This is the reverse of adding: the item event goes first, then GroupRemoved at one
            // position lower.
            observableChanged.OnNext(notifyEndpointAdded);

            if (groupVisibilityChanged)
            {
                effectiveUiIndex--;
                var notifyGrouopChanged = new GroupedEndpointCollectionChangedEventArgs(GroupedEndpointCollectionChangedEventArgs.Action.GroupRemoved,
                                                                                        groupIndex,
                                                                                        -1, -1,
                                                                                        effectiveUiIndex);
                observableChanged.OnNext(notifyGrouopChanged);
            }
        }

        // IDispoable pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After the subject is disposed, OnNext throws ObjectDisposedException. A change
                // that the dispatcher runs after Dispose therefore fails.
                observableChanged.Dispose();

                // Dispose all VMs if they are disposable
                foreach (var viewModel in viewModels)
                {
                    (viewModel as IDisposable)?.Dispose();
                }
                viewModels.Clear();
            }
        }
    }
}
