/*
 * Shows an artist as a grid of items below a header that holds artwork and a button which starts
 * discovery from the artist. MinimalArtistView switches on the endpoint state, uses
 * MinimalArtistContentView for content, and gives the error state the problem-solutions view
 * model. The content view stacks a header adapter and a grid adapter in one ConcatAdapter. Datum
 * changes refresh the header through UpdateHeader, and Snapshot changes refill the grid. Header
 * button clicks reach OnHeaderButtonPressed through the callback given to the header adapter.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using Android.Widget;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using bravarex.Core.ValueConverters.MediaMetadata;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using bravarex.Core.Support.Extensions;

namespace bravarex.Browse
{
    /// <summary>
    /// Header adapter that also listens for clicks on the header's button and forwards the clicked
    /// view to a callback supplied by its owner.
    /// </summary>
    class MinimalArtistViewHeaderAdapter : RecyclerViewHeaderAdatper, View.IOnClickListener
    {
        private readonly Action<View> headerButtonPressedCallback;

        public MinimalArtistViewHeaderAdapter(Android.Views.LayoutInflater inflater, Action<View> headerUpdateCallback, Action<View> headerButtonPressedCallback)
                : base(inflater, headerUpdateCallback)
        {
            this.headerButtonPressedCallback = headerButtonPressedCallback;
        }

        protected override int HeaderLayoutId => Resource.Layout.MinimalArtistHeader;

        protected override void ConfigureView(View view)
        {
            base.ConfigureView(view);

            // Wired after the base configuration so that clicks on the header's button reach
            // OnClick.
            view.FindViewById(Resource.Id.insert_radio_button).SetOnClickListener(this);
        }

        public void OnClick(View v)
        {
            headerButtonPressedCallback?.Invoke(v);
        }
    }

    class MinimalArtistContentView : BaseFragment<IMinimalArtistViewModel>
    {
        private readonly TagManager tagManager = new TagManager();
        private AdaptiveListGridViewAdapter adapter;
        private MinimalArtistViewHeaderAdapter headerAdapter;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var recyclerView = Context.CreateRecyclerViewSupportingStateRestoration();
            recyclerView.ConfigureNowPlayingBarPadding();

            // The ??= keeps both adapters across view recreation, so a rebuilt RecyclerView gets
            // the same adapters and their current contents.
            headerAdapter ??= new MinimalArtistViewHeaderAdapter(inflater, UpdateHeader, OnHeaderButtonPressed)
            {
                ShowHeader = true
            };

            adapter ??= new AdaptiveListGridViewAdapter(tagManager);

            recyclerView.SetAdapter(new ConcatAdapter(headerAdapter, adapter));

            // The column count comes from an integer resource, so it can vary by configuration.
            // ShowHeader is set on both the layout manager and the header adapter.
            var layoutManager = new GridWithHeaderLayoutManager(Context, Resources.GetInteger(Resource.Integer.grid_column_count))
            {
                ShowHeader = true
            };

            recyclerView.SetLayoutManager(layoutManager);

            return recyclerView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.Datum), UpdateHeaderContents);
            propertyChangeHandlers.Add(nameof(ViewModel.Snapshot), UpdateAdapterCollection);
        }

        private void UpdateHeader(View v)
        {
            if (v is null)
            {
                return;
            }

            // Artwork is derived from the datum only when the datum is an IMediaMetadata. The same
            // value fills both the foreground image and the background, and the background is
            // loaded with the second argument set to true.
            var artwork = MediaMetadataArtworkValueConverter.Convert(ViewModel?.Datum as IMediaMetadata, EDesiredArtworkQuality.Default, false);

            v.FindViewById<ImageView>(Resource.Id.artwork_image)?.SetNewImagePath(artwork, false, Resource.Drawable.default_album_art, Resource.Drawable.default_album_art);
            v.FindViewById<ImageView>(Resource.Id.artwork_background)?.SetNewImagePath(artwork, true, Resource.Drawable.default_album_art, Resource.Drawable.default_album_art);

            // This button shows the datum's title as its text.
            if (v.FindViewById<TextView>(Resource.Id.insert_radio_button) is TextView t)
            {
                t.Text = MediaMetadataTitleValueConverter.Convert(ViewModel.Datum as IMediaMetadata);
            }
        }

        private void OnHeaderButtonPressed(View v)
        {
            // The callback receives whichever header view was clicked, so the id check limits the
            // discover command to the radio button. The datum itself is passed as the command
            // argument.
            if (v.Id == Resource.Id.insert_radio_button)
            {
                ((IEndpointViewModel)ViewModel).CommandDiscover.ExecuteIfAble(ViewModel.Datum);
            }
        }
        private void UpdateHeaderContents()
        {
            headerAdapter?.TriggerHeaderUpdate();
        }

        private void UpdateAdapterCollection()
        {
            if (adapter is not null)
            {
                // Cell type and commands are reassigned on every snapshot change, and nothing
                // happens before the view has created the adapter.
                adapter.CellType = ECellType.Grid;
                adapter.Collection = ((ISnapshotViewModel<IMediaDatum>)ViewModel).Snapshot;
                adapter.OnItemClickCommand = ((IEndpointViewModel)ViewModel).CommandBrowse;
                adapter.OnItemActionsPressCommand = ((IEndpointViewModel)ViewModel).CommandShowActions;
            }
        }
    }

    class MinimalArtistView : EndpointViewModelFilterableBaseEndpointFragment<IMinimalArtistViewModel>
    {
        protected override string StateViewModelPropertyName => nameof(IEndpointViewModel.EndpointViewModelState);

        protected override BaseFragment<IMinimalArtistViewModel> CreateContentViewFragment()
        {
            return new MinimalArtistContentView();
        }

        protected override void UpdateViewState()
        {
            MoveToState(ViewModel.EndpointViewModelState);
        }

        protected override void SetViewModelForState(EEndpointViewModelState state, Fragment fragment, IMinimalArtistViewModel viewModel)
        {
            // Only the Error state receives a different view model; every other state falls back
            // to the base behaviour.
            if (state == EEndpointViewModelState.Error)
            {
                SetViewModelOnFragment(fragment, viewModel.ProblemSolutionsViewModel);
            }
            else
            {
                base.SetViewModelForState(state, fragment, viewModel);
            }
        }

        protected override string PageTitle => ViewModel.PageTitle;
    }
}
