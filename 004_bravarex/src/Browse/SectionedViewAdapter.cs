/*
 * Maps each section view model to one of three row kinds by its content type: a DeezerMix section
 * becomes a single artwork tile, a DeezerUpsell section a row with one button, and every other
 * section a full SectionViewHolder. GetItemViewType makes that choice, OnCreateViewHolder inflates
 * the matching layout and makes the adapter the click listener for the special rows,
 * OnBindViewHolder fills the data, and OnItemClick acts on the two special kinds.
 */
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Support;
using bravarex.Core.Support.Extensions;
using bravarex.Extensions;
using bravarex.ViewUtil;
using CyreTro.Os.App;

namespace bravarex.Browse
{
    class SectionedViewAdapter : PeldevioRecyclerViewAdapter<ISectionViewModel>
    {
        /// <summary>
        /// View type ids; each must differ so RecyclerView keeps holders of different kinds apart.
        /// </summary>
        private const int kItemTypeDefault = 0;
        private const int kItemTypeDeezerMix = 1;
        private const int kItemTypeDeezerUpsell = 2;

        private readonly ITagManager tagManager;

        public SectionedViewAdapter(ITagManager tagManager)
        {
            this.tagManager = tagManager;
        }

        public override int GetItemViewType(int position)
        {
            var viewModel = GetItemAt(position);
            if (viewModel.ContentType == ESectionContentType.DeezerMix)
            {
                return kItemTypeDeezerMix;
            }

            if (viewModel.ContentType == ESectionContentType.DeezerUpsell)
            {
                return kItemTypeDeezerUpsell;
            }

            return kItemTypeDefault;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == kItemTypeDeezerMix)
            {
                var view = LayoutInflater.Inflate(Resource.Layout.item_deezer_mix, parent, false);
                // The whole mix tile is clickable, with the adapter as listener.
                view.SetOnClickListener(this);
                return new PeldevioRecyclerViewViewHolder(view);
            }

            if (viewType == kItemTypeDeezerUpsell)
            {
                var view = LayoutInflater.Inflate(Resource.Layout.item_deezer_upsell, parent, false);
                // Only the upsell button is clickable; the layout must contain it or this line
                // throws.
                view.FindViewById(Resource.Id.DeezerUpsellButton).SetOnClickListener(this);
                return new PeldevioRecyclerViewViewHolder(view);
            }

            var sectionView = LayoutInflater.Inflate(Resource.Layout.item_section_view, parent, false);
            // Default rows receive the shared tag manager for their nested adapter.
            return new SectionViewHolder(sectionView, tagManager);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The row kind is worked out again from the current item rather than read from the
            // holder.
            var viewType = GetItemViewType(position);
            var viewModel = GetItemAt(position);
            if (viewType == kItemTypeDefault)
            {
                // The type check skips binding if the holder is not a SectionViewHolder; upsell
                // rows are never bound, as their layout is static.
                if (holder is SectionViewHolder sectionViewHolder)
                {
                    sectionViewHolder.ViewModel = viewModel;
                }
            }
            else if (viewType == kItemTypeDeezerMix)
            {
                if (holder is PeldevioRecyclerViewViewHolder peldevioRecyclerViewViewHolder && peldevioRecyclerViewViewHolder.ItemView != null)
                {
                    var image = peldevioRecyclerViewViewHolder.ItemView.FindViewById<ImageView>(Resource.Id.Image);
                    // DeezerMix items must implement IEndpointBrowseViewModel; otherwise the
                    // as-cast gives null and reading Datum throws.
                    image.SetNewImagePath((viewModel as IEndpointBrowseViewModel).Datum.GetHighResArtworkUri(), false);
                }
            }
        }

        protected override void OnItemClick(int position, View view, ISectionViewModel item)
        {
            // A mix plays the item's datum through its play command, an upsell opens a fixed web
            // address, and clicks on default rows do nothing here.
            if (GetItemViewType(position) == kItemTypeDeezerMix)
            {
                (item as IEndpointViewModel).CommandPlay.ExecuteIfAble((item as IEndpointBrowseViewModel).Datum);
            }
            else if (GetItemViewType(position) == kItemTypeDeezerUpsell)
            {
                // Nothing happens if the parent recycler or its context is not available.
                ParentRecyclerView?.Context?.LaunchIntentWithUri("https://dzr.fm/airable");
            }
        }
    }
}
