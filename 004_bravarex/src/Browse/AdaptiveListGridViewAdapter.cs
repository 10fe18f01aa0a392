/*
 * Binds media items to rows that are either list cells or grid cells, depending on CellType. Each
 * row and its actions button report taps to the adapter itself. OnItemClick then sends
 * actions-button taps to OnItemActionsPressCommand and every other tap to the base handling.
 * Artwork visibility is worked out per item from the cell type, ShowTrackArtwork and the kind of
 * item.
 */
using System;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Support.Extensions;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;
using CyreTro.Os.App;
using AndroidX.Core.Util;
using Android.Provider;

namespace bravarex.Browse
{
    internal class AdaptiveListGridViewAdapter : PeldevioRecyclerViewAdapter<IMediaDatum>
    {
        private const int kCellTypeList = 0;
        private const int kCellTypeGrid = 1;

        private readonly ITagManager tagManager;

        /// <summary>
        /// Defaults to true, so list rows show artwork unless this is turned off.
        /// </summary>
        public bool ShowTrackArtwork { get; set; } = true;

        public AdaptiveListGridViewAdapter(ITagManager tagManager)
        {
            this.tagManager = tagManager;
        }

        public ECellType CellType { get; set; }
        public bool ShowTrackNumbers { get; set; }
        public IMvxCommand<IMediaDatum>? OnItemActionsPressCommand { get; set; }

        /// <summary>
        /// Every row gets the same view type, taken from CellType; any value other than List or
        /// Grid throws.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (CellType == ECellType.List)
            {
                return kCellTypeList;
            }

            if (CellType == ECellType.Grid)
            {
                return kCellTypeGrid;
            }

            throw new InvalidOperationException();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View? view;

            if (viewType == kCellTypeGrid)
            {
                view = LayoutInflater.Inflate(Resource.Layout.ListItem_Standard_Grid, parent, false);
            }
            else
            {
                view = LayoutInflater.Inflate(Resource.Layout.ListItem_Standard_List, parent, false);
            }

            Do.Assert(view != null);

            // The adapter listens to both the whole row and its actions button; OnItemClick tells
            // the two apart by view id.
            view.SetOnClickListener(this);

            var actionButton = view.FindViewById(Resource.Id.list_item_actions);
            actionButton.SetOnClickListener(this);

            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IMediaDatum? metadata = GetItemAt(position);
            View datum = holder.ItemView;

            if (datum != null)
            {
                var isGridMode = CellType == ECellType.Grid;

                // Example: in list mode with ShowTrackArtwork false, the result stays Hide even
                // for a track. In list mode with it true, a track or album gets AlwaysShow and
                // anything else gets ShowIfPresent. Grid mode gives AlwaysShow whatever the flag
                // says.
                var artworkVisibilityType = DatumItemBinding.EArtworkVisibility.Hide;
                if (ShowTrackArtwork || isGridMode)
                {
                    // Always show artwork when in grid mode
                    // or in list mode with track artwork enabled and it is a track or an album
                    if (isGridMode || metadata.IsTrack() || metadata.IsAlbum()) 
                    {
                        artworkVisibilityType = DatumItemBinding.EArtworkVisibility.AlwaysShow;
                    }
                    else
                    {
                        // Show if it has artwork, else hide space
                        artworkVisibilityType = DatumItemBinding.EArtworkVisibility.ShowIfPresent;
                    }
                }

                // This adapter never uses the podcast-episode layout.
                DatumItemBinding.Bind(datum, tagManager, metadata,
                                      isPodcastEpisode: false,
                                      artworkVisibility: artworkVisibilityType,
                                      showTrackNumbers: ShowTrackNumbers);
            }
        }

        protected override void OnItemClick(int position, View view, IMediaDatum item)
        {
            // An actions-button tap runs the command only when it is set and able to execute, and
            // it skips the default item handling.
            if (view.Id == Resource.Id.list_item_actions)
            {
                OnItemActionsPressCommand?.ExecuteIfAble(item);
                return;
            }

            // Default Item Pressed
            base.OnItemClick(position, view, item);
        }
    }
}
