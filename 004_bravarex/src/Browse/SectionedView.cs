/*
 * Shows a sectioned endpoint whose content can be filtered. SectionedView picks a searchable or a
 * plain content fragment depending on whether the view model is an IEndpointRootViewModel,
 * switches on ViewModelState, and gives the error state the problem-solutions view model.
 * Filtering reaches the base class through a list of view model properties to watch, flags for
 * whether filtering is supported or active, and handlers that store the filter term or run the
 * engage command. SectionContentAdapter renders one section's items with a layout chosen from the
 * section's content type, binding title, subtitle and artwork, and it sends action-button taps to
 * CommandActions.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;
using Java.Lang;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using Android.Widget;
using AndroidX.Fragment.App;
using MvvmCross.Commands;
using CyreTro.Os;

namespace bravarex.Browse
{
    class SectionedView : FitlerableBaseEndpointFragment<ISectionedViewModel>
    {
        /// <summary>
        /// These are the view model properties returned as FilterModeViewModelProperties, and they
        /// back CanPerformFiltering and IsFilterModeActive.
        /// </summary>
        private static readonly string[] kFilteringPropertyNames = new[]
        {
            nameof(ISectionedViewModel.SupportsContentFiltering),
            nameof(ISectionedViewModel.FilterModeActive),
        };

        protected override string StateViewModelPropertyName => nameof(ISectionedViewModel.ViewModelState);

        protected override BaseFragment<ISectionedViewModel> CreateContentViewFragment()
        {
            // The choice depends on ViewModel at the moment the content fragment is created, and
            // with no view model the plain content view is used.
            if (IsContentViewSearchable)
            {
                return new SearchableSectionedContentView();
            }
            else
            {
                return new SectionedContentView();
            }
        }

        protected override void UpdateViewState()
        {
            MoveToState(ViewModel.ViewModelState);
        }

        protected override void SetViewModelForState(EEndpointViewModelState state, Fragment fragment, ISectionedViewModel viewModel)
        {
            if (state == EEndpointViewModelState.Error)
            {
                SetViewModelOnFragment(fragment, viewModel.ProblemSolutionsViewModel);
            }
            else
            {
                base.SetViewModelForState(state, fragment, viewModel);
            }
        }

        protected bool IsContentViewSearchable => ViewModel is not null && ViewModel is IEndpointRootViewModel;

        protected override IEnumerable<string> FilterModeViewModelProperties => kFilteringPropertyNames;

        /// <summary>
        /// This property and IsFilterModeActive both read false when no view model is set.
        /// </summary>
        protected override bool CanPerformFiltering => ViewModel?.SupportsContentFiltering ?? false;

        protected override bool IsFilterModeActive => ViewModel?.FilterModeActive ?? false;

        protected override bool OnFilterValueChanged(string newFilterTerm)
        {
            // Returning false reports that the term was not stored. Otherwise the term goes
            // straight to the view model and true is returned.
            if (ViewModel is null)
            {
                return false;
            }

            ViewModel.FilterTerm = newFilterTerm;

            return true;
        }

        protected override void OnFilterButtonPressed()
        {
            ViewModel?.CommandEngageFilterMode?.ExecuteIfAble();
        }

        protected override string PageTitle => ViewModel.PageTitle;

    }

    class SectionContentAdapter : PeldevioRecyclerViewAdapter<IMediaDatum>
    {
        private readonly ITagManager tagManager;
        private ESectionContentType sectionContentType;

        const int kItemTypeBubble = 0;
        const int kItemTypeContainer = 1;
        const int kItemTypeTrack = 2;
        const int kItemTypeUltraWideContainer = 3;
        const int kItemTypeWideContainer = 4;
        /// <summary>
        /// Fallback view type for content types without a mapping, which OnCreateViewHolder
        /// inflates with the same layout as the bubble type.
        /// </summary>
        const int kItemTypeUnknown = 0x00C6E3BF;

        public SectionContentAdapter(ITagManager tagManager)
        {
            this.tagManager = tagManager;
        }

        public IMvxCommand<IMediaDatum> CommandActions { get; set; }

        public ESectionContentType ContentType
        {
            get => sectionContentType;
            set
            {
                // Every item shares one view type, so a changed content type needs a full rebind.
                // Assigning the same value again does nothing.
                if (sectionContentType != value)
                {
                    sectionContentType = value;
                    NotifyDataSetChanged();
                }
            }
        }

        public override int GetItemViewType(int position)
        {
            // The type depends only on ContentType and never on position. For example, Bubble and
            // StackedBubble both yield 0 and share one layout, and Track and StackedTrack both
            // yield 2.
            return ContentType switch
            {
                ESectionContentType.Bubble => kItemTypeBubble,
                ESectionContentType.StackedBubble => kItemTypeBubble,
                ESectionContentType.Container => kItemTypeContainer,
                ESectionContentType.StackedTrack => kItemTypeTrack,
                ESectionContentType.Track => kItemTypeTrack,
                ESectionContentType.WideContainer => kItemTypeWideContainer,
                ESectionContentType.UltraWideContainer => kItemTypeUltraWideContainer,
                _ => kItemTypeUnknown

            };
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutFileId = viewType switch
            {
                kItemTypeBubble => Resource.Layout.SectionContentEntityInformationItem,
                kItemTypeContainer => Resource.Layout.SectionContainerItem,
                kItemTypeTrack => Resource.Layout.SectionContentTrackItem,
                kItemTypeUltraWideContainer => Resource.Layout.SectionContainerUltraWideItem,
                kItemTypeWideContainer => Resource.Layout.SectionContainerWideItem,
                _ => Resource.Layout.SectionContentEntityInformationItem
            };

            var view = LayoutInflater.Inflate(layoutFileId, parent, false);

            view.SetOnClickListener(this);

            // Only bubble items route their title button through this adapter, while action_button
            // is wired in any layout that has it.
            if (viewType == kItemTypeBubble)
            {
                view.FindViewById(Resource.Id.btn_title).SetOnClickListener(this);
            }


            view.FindViewById(Resource.Id.action_button)?.SetOnClickListener(this);

            return new PeldevioRecyclerViewViewHolder(view);
        }
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var datum = GetItemAt(position);

            var view = holder.ItemView;

            BindSectionItem(view, datum);
        }

        private void BindSectionItem(View view, IMediaDatum datum)
        {
            if (view is null)
            {
                return;
            }

            // The title is computed once and written to the btn_title control, which each layout
            // may provide.
            string title = MediaMetadataTitleValueConverter.Convert(datum, tagManager);

            if (view.FindViewById<TextView>(Resource.Id.btn_title) is TextView titleLabel)
            {
                titleLabel.Text = title;
            }
            else if (view.FindViewById<Button>(Resource.Id.btn_title) is Button titleButton)
            {
                ((TextView)titleButton).Text = title;
            }

            if (view.FindViewById<TextView>(Resource.Id.subtitle) is TextView subtitleLabel)
            {
                subtitleLabel.Text = MediaMetadataSubtitleValueConverter.Convert(datum, false, false, tagManager);
            }

            if (view.FindViewById<ImageView>(Resource.Id.artwork_image) is ImageView artworkView)
            {
                // Artists fall back to artist art and everything else to album art, and the chosen
                // drawable is passed for both fallback arguments.
                int imageDefaultArt = datum.IsArtist() ? Resource.Drawable.default_artist_art : Resource.Drawable.default_album_art;

                artworkView.SetNewImagePath(
                    MediaMetadataArtworkValueConverter.Convert(datum, EDesiredArtworkQuality.Default, false, tagManager),
                    false,
                    imageDefaultArt,
                    imageDefaultArt);
            }
        }

        protected override void OnItemClick(int position, View view, IMediaDatum item)
        {
            // Taps on the action button open the item's actions, and every other tap goes to the
            // base item-click handling.
            if (view.Id == Resource.Id.action_button)
            {
                CommandActions?.ExecuteIfAble(item);
            }
            else
            {
                base.OnItemClick(position, view, item);
            }
        }
    }
}
