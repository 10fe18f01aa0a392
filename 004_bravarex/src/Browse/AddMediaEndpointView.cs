/*
 * Lists media endpoints grouped by type, with a text header row before each non-empty group, and
 * lets the user toggle whether each endpoint is configured. A base adapter flattens a grouped
 * collection into RecyclerView positions and maps positions back to group and cell indices. It
 * also turns the collection's change events into insert and remove notifications. A concrete
 * adapter supplies the endpoint cell, whose holder updates title, artwork, availability and switch
 * state as its view model changes, and runs a configure command on tap. The fragment hosts the
 * list and hands the view model's collection and command to the adapter.
 */
using Android.Graphics;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Binding.BindingContext;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using bravarex.Controls;
using bravarex.Core;
using bravarex.Core.Browse;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.ValueConverters;
using MvvmCross.Commands;

namespace bravarex.Browse
{
    /// <summary>
    /// Each handler looks up its view in the item view on every update, so the holder keeps no view
    /// references between bindings.
    /// </summary>
    internal class AddMediaEndpointCellHolder : PeldevioRecyclerViewViewHolder<IMediaEndpointCellViewModel>
    {
        public AddMediaEndpointCellHolder(View itemView) : base(itemView)
        {
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action>? propertyChangeHandlers)
        {
            propertyChangeHandlers!.Add(nameof(Core.Browse.ViewModels.MediaEndpointCells.IMediaEndpointCellViewModel.Title), UpdateEndpointName);
            propertyChangeHandlers.Add(nameof(Core.Browse.ViewModels.MediaEndpointCells.IMediaEndpointCellViewModel.Artwork), UpdateEndpointArtwork);
            propertyChangeHandlers.Add(nameof(Core.Browse.ViewModels.MediaEndpointCells.IMediaEndpointCellViewModel.IsAvailable), UpdateEndpointAvailability);
            propertyChangeHandlers.Add(nameof(Core.Browse.ViewModels.MediaEndpointCells.IMediaEndpointCellViewModel.IsConfigured), UpdateConfigurationState);
        }

        private void UpdateEndpointName()
        {
            this.ItemView!.FindViewById<TextView>(Resource.Id.endpointTitle)!.Text = ViewModel.Title;
        }

        private void UpdateEndpointArtwork()
        {
            var artworkView = this.ItemView!.FindViewById<ImageView>(Resource.Id.endpointArtwork);
            if (artworkView != null)
            {
                var artworkUri = MusicSourceImageValueConverter.Convert(ViewModel.Artwork, true);
                artworkView.SetNewImagePath(artworkUri, false, Resource.Drawable.ic_placeholder_room, Resource.Drawable.ic_placeholder_room);
            }
        }

        private void UpdateEndpointAvailability()
        {
            var unavailableText = this.ItemView!.FindViewById(Resource.Id.unavailableText)!;
            // Invisible rather than Gone keeps the label's space in the row when the endpoint is
            // available, so the row layout does not shift.
            unavailableText.Visibility = ViewModel.IsAvailable ? ViewStates.Invisible : ViewStates.Visible;
        }

        private void UpdateConfigurationState()
        {
            var settingsSwitch = this.ItemView!.FindViewById<Switch>(Resource.Id.settingsSwitch)!;
            settingsSwitch.Checked = ViewModel.IsConfigured;
        }
    }

    /// <summary>
    /// Subclasses provide cell view types, holders, binding and click handling; header rows are
    /// created and bound here and never reach the subclass.
    /// </summary>
    internal abstract class GroupedEndpointAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        /// <summary>
        /// Subclass cell view types must differ from this value, or their rows would be treated as
        /// headers in OnCreateViewHolder.
        /// </summary>
        public const int kItemTypeHeader = 13034431;

        private readonly ILocalisedTextProvider textProvider;

        private IDisposable? collectionWatcher;
        private IGroupedEndpointCollection? collection;
        private global::AndroidX.RecyclerView.Widget.RecyclerView? parentRecyclerView;

        public GroupedEndpointAdapter()
        {
            // The localised text provider is resolved from the MvvmCross IoC container when the
            // adapter is constructed, so it must be registered by then.
            this.textProvider = MvvmCross.Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        public IGroupedEndpointCollection? Collection
        {
            get => this.collection;
            set => this.OnAdapterCollectionChanged(value);
        }

        public override int ItemCount => GetItemCount();

        /// <summary>
        /// Sealed so header rows always get kItemTypeHeader; every other position is typed by the
        /// subclass.
        /// </summary>
        public sealed override int GetItemViewType(int position)
        {
            return this.IsPositionAHeader(position) ? kItemTypeHeader : this.GetEndpointCellViewType(position);
        }

        public abstract int GetEndpointCellViewType(int position);

        public sealed override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == kItemTypeHeader)
            {
                return new PeldevioRecyclerViewViewHolder(inflater.Inflate(Resource.Layout.block_text, parent, false)!);
            }

            return this.CreateItemViewHolder(inflater, parent, viewType);
        }

        public abstract RecyclerView.ViewHolder CreateItemViewHolder(LayoutInflater inflater, ViewGroup parent, int viewType);

        public sealed override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A cell index of -1 marks a header row, and groupIndex selects which group's title to
            // show; an unknown group type throws.
            var (groupIndex, cellIndex) = this.GetPositionDetails(position);

            if (cellIndex == -1)
            {
                var textView = holder.ItemView.FindViewById<TextView>(Resource.Id.blurbText);
                if (textView != null)
                {
                    var text = this.Collection!.Groups[groupIndex].GroupType switch
                    {
                        EEndpointGroupType.Linn => this.textProvider.Text("Browse.AddMusicSource.Grouping.Peldevio", "Peldevio"),
                        EEndpointGroupType.InternetRadio => this.textProvider.Text("Browse.AddMusicSource.Grouping.InternetRadio", "Internet Radio"),
                        EEndpointGroupType.StreamingServices => this.textProvider.Text("Browse.AddMusicSource.Grouping.StreamingService", "Music Streaming"),
                        EEndpointGroupType.MediaServers => this.textProvider.Text("Browse.AddMusicSource.Grouping.LocalEndpoints", "Local Servers"),
                        _ => throw new SwitchExpressionException(this.Collection.Groups[groupIndex].GroupType),
                    };

                    textView.Text = text;
                }
            }
            else
            {
                // Cell indices address the flat ViewModels list, which spans all groups.
                var itemViewModel = this.collection!.ViewModels[cellIndex];
                this.BindItemViewHolder(holder, position, itemViewModel);
            }
        }

        public abstract void BindItemViewHolder(RecyclerView.ViewHolder holder, int position,
            IMediaEndpointCellViewModel item);

        public override void OnAttachedToRecyclerView(global::AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            this.parentRecyclerView = recyclerView;
        }

        public override void OnDetachedFromRecyclerView(global::AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            this.parentRecyclerView = null;
        }

        /// <summary>
        /// One listener is shared by every cell, so the clicked row is found from the view: first
        /// its containing holder, then that holder's position in this adapter. Clicks are dropped
        /// when no holder is found or the position is NoPosition, for example while the item is
        /// being removed.
        /// </summary>
        public void OnClick(View? view)
        {
            if (view is null || this.parentRecyclerView is null)
            {
                return;
            }

            var holder = this.parentRecyclerView.FindContainingViewHolder(view);
            if (holder is null)
            {
                return;
            }

            var position = holder.BindingAdapterPosition;
            if (position == RecyclerView.NoPosition)
            {
                return;
            }

            var itemViewModel = this.GetItemViewModel(position);
            this.OnCellClicked(position, itemViewModel);
        }

        public abstract void OnCellClicked(int position, IMediaEndpointCellViewModel itemViewModel);

        /// <summary>
        /// The previous subscription is disposed first, so events from a replaced collection stop
        /// reaching this adapter. A full refresh follows because positions from the old collection
        /// no longer apply.
        /// </summary>
        private void OnAdapterCollectionChanged(IGroupedEndpointCollection? collection)
        {
            this.collectionWatcher?.Dispose();
            this.collectionWatcher = null;

            this.collection = collection;

            if (this.collection != null)
            {
                this.collectionWatcher = collection!.OnCollectionChanged.Subscribe(OnCollectionChanged);
            }

            NotifyDataSetChanged();
        }

        private void OnCollectionChanged(GroupedEndpointCollectionChangedEventArgs args)
        {
            // The event already carries a flat position that counts header rows, so it is passed
            // straight to the insert and remove notifications; other action types cause no
            // notification.
            if (args.Type is GroupedEndpointCollectionChangedEventArgs.Action.ItemAdded
                or GroupedEndpointCollectionChangedEventArgs.Action.ItemRemoved)
            {
                if (args.Type == GroupedEndpointCollectionChangedEventArgs.Action.ItemAdded)
                {
                    this.NotifyItemInserted(args.UIChangeIndexIncludingHeaders);
                }
                else
                {
                    this.NotifyItemRemoved(args.UIChangeIndexIncludingHeaders);
                }
            }
            else if (args.Type == GroupedEndpointCollectionChangedEventArgs.Action.GroupAdded)
            {
                this.NotifyItemInserted(args.UIChangeIndexIncludingHeaders);
            }
            else if (args.Type == GroupedEndpointCollectionChangedEventArgs.Action.GroupRemoved)
            {
                this.NotifyItemRemoved(args.UIChangeIndexIncludingHeaders);
            }
        }

        /// <summary>
        /// Counts every view model plus one header per non-empty group. Example: groups with 2, 0
        /// and 3 entries give 5 cells and 2 headers, 7 rows.
        /// </summary>
        private int GetItemCount()
        {
            var count = 0;

            if (this.Collection != null)
            {
                count += this.Collection.ViewModels.Count;

                foreach (var group in this.Collection.Groups)
                {
                    if (group.EntryCount > 0)
                    {
                        count += 1;
                    }
                }
            }

            return count;
        }

        private bool IsPositionAHeader(int position)
        {
            var (_, cellIndex) = this.GetPositionDetails(position);
            return cellIndex == -1;
        }

        public IMediaEndpointCellViewModel GetItemViewModel(int position)
        {
            var (_, cellIndex) = this.GetPositionDetails(position);
            return this.Collection!.ViewModels[cellIndex];
        }

        /// <summary>
        /// Walks the groups in order, skips empty ones and counts the headers before the current
        /// group, assuming groups are listed by StartIndex with consecutive ranges. Example: A
        /// (start 0, 2 entries), B (start 2, 0), C (start 2, 3). For position 5, A's header is 0
        /// and 5-0-1=4 is past A's end of 2, so the offset becomes 1. B is skipped. C's header is
        /// 2+1=3, and 5-1-1=3 is below 5, giving (2, 3). Position 3 matches C's header and gives
        /// (2, -1).
        /// </summary>
        private (int groupIndex, int cellIndex) GetPositionDetails(int position)
        {
            var cellPosition = -1;
            var groupIndex = 0;

            var headerOffset = 0;

            for (groupIndex = 0; groupIndex < collection!.Groups.Count; groupIndex++)
            {
                var group = collection.Groups[groupIndex];
                if (group.EntryCount == 0)
                {
                    continue;
                }

                var headerPosition = group.StartIndex + headerOffset;
                if (position == headerPosition)
                {
                    break;
                }

                cellPosition = position - headerOffset - 1;
                if (cellPosition < group.StartIndex + group.EntryCount)
                {
                    break;
                }

                cellPosition = -1;
                headerOffset += 1;
            }

            // A position past every group also returns a cell index of -1, with groupIndex equal
            // to the group count.
            return (groupIndex, cellPosition);
        }
    }

    internal class AddMediaEndpointAdapter : GroupedEndpointAdapter
    {
        private const int kItemTypeCell = 1;

        public IMvxCommand<IMediaEndpointCellViewModel>? CommandConfigure { get; set; }

        public override int GetEndpointCellViewType(int position) => kItemTypeCell;

        public override RecyclerView.ViewHolder CreateItemViewHolder(LayoutInflater inflater, ViewGroup parent, int viewType)
        {
            var root = inflater.Inflate(Resource.Layout.add_media_endpoint_entry, parent, false)!;
            // Row clicks go to the shared OnClick in the base adapter, which resolves the row and
            // then calls OnCellClicked.
            root.SetOnClickListener(this);

            return new AddMediaEndpointCellHolder(root);
        }

        public override void BindItemViewHolder(RecyclerView.ViewHolder holder, int position,
            IMediaEndpointCellViewModel item)
        {
            if (holder is AddMediaEndpointCellHolder recyclerViewHolder)
            {
                recyclerViewHolder.ViewModel = item;
            }
        }

        /// <summary>
        /// Tapping a row passes its view model to the command supplied by the view; nothing happens
        /// until that command is set.
        /// </summary>
        public override void OnCellClicked(int position, IMediaEndpointCellViewModel itemViewModel)
        {
            this.CommandConfigure?.ExecuteIfAble(itemViewModel);
        }
    }

    internal class AddMediaEndpointView : ViewUtil.BaseFragment<IAddMediaEndpointViewModel>
    {
        private RecyclerView recyclerView = null!;
        private AddMediaEndpointAdapter adapter = null!;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The recycler view is created in code rather than inflated. The adapter is kept
            // across calls, so a recreated view reuses it.
            this.recyclerView = this.Context!.CreateRecyclerViewSupportingStateRestoration();
            this.recyclerView.ConfigureNowPlayingBarPadding();
            this.recyclerView.SetLayoutManager(new LinearLayoutManager(this.Context, LinearLayoutManager.Vertical, false));

            if (this.adapter == null)
            {
                this.adapter = new AddMediaEndpointAdapter();
            }

            this.recyclerView.SetAdapter(this.adapter);

            return this.recyclerView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action>? propertyChangeHandlers)
        {
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Hands the endpoint collection and the toggle command to the adapter; if the view
            // model is set before OnCreateView has created the adapter, this step is skipped.
            if (this.adapter != null)
            {
                this.adapter.Collection = this.ViewModel!.EndpointCollection;
                this.adapter.CommandConfigure = this.ViewModel.CommandToggleConfiguredMediaEndpoint;
            }
        }

        protected override string PageTitle => this.ViewModel!.PageTitle;
    }
}
