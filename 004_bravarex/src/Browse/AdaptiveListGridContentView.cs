/*
 * Shows an endpoint's browse contents in a RecyclerView whose rows come from a header adapter
 * followed by a content adapter. The rows are laid out as a grid or as a single-column list,
 * depending on the view model. Property-change handlers keyed by view model property names update
 * the adapter data, the header, the alphamap index strip and the layout. Clicks on header buttons
 * and on the toolbar toggle are forwarded to view model commands. A second fragment wraps this one
 * with a search bar and swaps between it and a search view as the search state changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Common;
using bravarex.Controls;
using bravarex.Core.Browse.UPnP.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using CyreTro.Os.App;

namespace bravarex.Browse
{
    internal class AdaptiveListGridContentView : ViewUtil.BaseFragment<IEndpointViewModel>, View.IOnClickListener, IAlphamapDelegate
    {
        private readonly ITagManager m_TagManager = new TagManager();

        /// <summary>
        /// Column count for grid mode, read from resources in OnCreateView; list mode uses a span
        /// count of 1 instead.
        /// </summary>
        private int m_NumberOfColumns;
        /// <summary>
        /// Created only when the view model supports layout toggling (see SetupToolbar) and null
        /// otherwise, which is why UpdateHeaderButton checks it before use.
        /// </summary>
        private ImageButton m_ToolbarHeaderButton;

        private RecyclerView m_ContentRecycler;
        private AdaptiveListGridHeaderAdapter m_HeaderAdapter;
        private AdaptiveListGridViewAdapter m_Adapter;
        private GridWithHeaderLayoutManager m_LayoutManager;
        private Alphamap m_Alphamap;
        private AlphamapHandle m_AlphamapHandle;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.adaptive_grid_list_content_view, container, false);

            // Perform setup of Alphamap
            m_Alphamap = rootView.FindViewById<Alphamap>(Resource.Id.alphamap);
            // This fragment implements the delegate interface through GetHandleView and
            // OnAlphamapJumpRequested further down.
            m_Alphamap.SetDelegate(this);

            m_AlphamapHandle = rootView.FindViewById<AlphamapHandle>(Resource.Id.alphamapHandle);

            m_ContentRecycler = rootView.FindViewById<RecyclerView>(Resource.Id.recyclerView)!;
            m_ContentRecycler.HasFixedSize = true;

            m_ContentRecycler.ConfigureNowPlayingBarPadding();

            // Adapters are only created when missing, so a view recreated on the same fragment
            // instance reuses the existing adapters and the data already assigned to them.
            if (m_Adapter == null)
            {
                m_Adapter = new AdaptiveListGridViewAdapter(m_TagManager);
            }

            if (m_HeaderAdapter == null)
            {
                // The header adapter is given UpdateHeader as its header update callback, together
                // with this fragment, which implements View.IOnClickListener.
                m_HeaderAdapter = new AdaptiveListGridHeaderAdapter(inflater, UpdateHeader, this);
            }

            // The header adapter comes first, so content item i sits at position i plus the header
            // adapter's item count; OnAlphamapJumpRequested adds that offset when scrolling.
            this.m_ContentRecycler.SetAdapter(new ConcatAdapter(new RecyclerView.Adapter[]
            {
                m_HeaderAdapter,
                m_Adapter
            }));

            this.m_NumberOfColumns = Resources!.GetInteger(Resource.Integer.number_of_columns);

            this.m_LayoutManager = new GridWithHeaderLayoutManager(this.Context!, this.m_NumberOfColumns);
            this.m_ContentRecycler.SetLayoutManager(m_LayoutManager);


            // The first layout is applied without animation; later LayoutMode changes go through
            // the parameterless UpdateLayout, which animates. It returns early while no view model
            // is set.
            UpdateLayout(false);

            return rootView;
        }

        /// <summary>
        /// Header buttons are matched by resource id and the toolbar toggle by reference; a toggle
        /// click on a view model without layout modes does nothing.
        /// </summary>
        public virtual void OnClick(View v)
        {
            if (v.Id == Resource.Id.playButton)
            {
                ViewModel!.CommandPlay.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.actionButton)
            {
                ViewModel!.CommandShowActions.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.sortButton)
            {
                ViewModel!.CommandShowSortingOptions.ExecuteIfAble();
            }
            else if (v == m_ToolbarHeaderButton)
            {
                if (!(ViewModel is IAdaptiveGridListViewModel adaptiveGridListViewModel))
                {
                    return;
                }

                adaptiveGridListViewModel.CommandToggleLayoutMode.ExecuteIfAble();
            }
        }

        /// <summary>
        /// Each entry maps a view model property name to the method that refreshes the matching
        /// part of the UI; page subtitle and sorting capability both only need the header redrawn.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action>? propertyChangeHandlers)
        {
            propertyChangeHandlers!.Add(nameof(IEndpointViewModel.PageSubtitle), PerformHeaderUpdate);
            propertyChangeHandlers.Add(nameof(ISnapshotViewModel<IMediaDatum>.Snapshot), UpdateAdapterAdapter);
            propertyChangeHandlers.Add(nameof(ISnapshotViewModel.HasIndexList), UpdateAlphamap);
            propertyChangeHandlers.Add(nameof(IAdaptiveGridListViewModel.HideHeader), UpdateHeaderVisibility);
            propertyChangeHandlers.Add(nameof(IAdaptiveGridListViewModel.LayoutMode), UpdateLayout);
            propertyChangeHandlers.Add(nameof(IEndpointViewModel.CanPerformContentSorting), PerformHeaderUpdate);
        }

        protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            base.SetupToolbar(lhs, rhs);

            if (ViewModel is IAdaptiveGridListViewModel adaptiveGridListViewModel)
            {
                // The button starts with the grid icon and is then set to match the current layout
                // mode; a mode other than Grid or List throws.
                m_ToolbarHeaderButton = Context!.CreateIconToolbarButton(Resource.Drawable.ic_toolbar_grid);
                m_ToolbarHeaderButton.SetOnClickListener(this);
                rhs.AddView(m_ToolbarHeaderButton);

                ECellType cellType;
                switch (adaptiveGridListViewModel.LayoutMode)
                {
                    case ELayoutMode.Grid:
                        cellType = ECellType.Grid;
                        break;
                    case ELayoutMode.List:
                        cellType = ECellType.List;
                        break;
                    default:
                        throw new SwitchExpressionException(adaptiveGridListViewModel.LayoutMode);
                }

                UpdateHeaderButton(cellType);
            }
        }

        protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            // Removing and disposing the button, then nulling the field, makes later
            // UpdateHeaderButton calls skip it until SetupToolbar runs again.
            if (m_ToolbarHeaderButton != null)
            {
                rhs.RemoveView(m_ToolbarHeaderButton);
                m_ToolbarHeaderButton.Dispose();
                m_ToolbarHeaderButton = null;
            }

            base.TeardownToolbar(lhs, rhs);
        }

        private void PerformHeaderUpdate()
        {
            this.m_HeaderAdapter?.TriggerHeaderUpdate();
        }

        private void UpdateHeaderVisibility()
        {
            if (this.m_HeaderAdapter != null)
            {
                // The header is hidden for endpoint root and UPnP root view models whatever
                // HideHeader says. The header adapter and the layout manager are both told, so
                // they agree on whether a header row exists.
                var showHeader = !(this.ViewModel is IEndpointRootViewModel
                                   || this.ViewModel is IUPnPRootViewModel
                                   || this.ViewModel.HideHeader);
                this.m_HeaderAdapter.ShowHeader = showHeader;
                this.m_LayoutManager.ShowHeader = showHeader;
            }
        }

        /// <summary>
        /// Rebinds the content adapter to the new snapshot and to the browse and show-actions
        /// commands it uses for item taps and action presses.
        /// </summary>
        private void UpdateAdapterAdapter()
        {
            if (this.m_Adapter is { })
            {
                this.m_Adapter.Collection = this.ViewModel!.Snapshot;
                this.m_Adapter.OnItemClickCommand = this.ViewModel.CommandBrowse;
                this.m_Adapter.OnItemActionsPressCommand = this.ViewModel.CommandShowActions;
            }
        }

        private void UpdateAlphamap()
        {
            var hasIndexList = this.ViewModel!.HasIndexList;
            if (this.m_Alphamap != null)
            {
                // The right padding reserves room for the alphamap only while it is shown;
                // otherwise it drops to 0 and the content uses the full width.
                this.m_Alphamap.Visibility = hasIndexList ? ViewStates.Visible : ViewStates.Gone;
            }

            if (this.m_ContentRecycler != null)
            {
                this.m_ContentRecycler.SetPadding(
                    this.m_ContentRecycler.PaddingLeft,
                    this.m_ContentRecycler.PaddingTop,
                    hasIndexList ? (int)this.Resources!.GetDimension(Resource.Dimension.alphamap_padding_right) : 0,
                    this.m_ContentRecycler.PaddingBottom);
            }
        }

        /// <summary>
        /// Called through the header adapter with the header's item view; a missing subtitle or
        /// sort view is simply skipped.
        /// </summary>
        private void UpdateHeader(View itemView)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            var pageSubtitleView = itemView.FindViewById<TextView>(Resource.Id.subtitleText);
            if (pageSubtitleView != null)
            {
                pageSubtitleView.Text = this.ViewModel.PageSubtitle;
            }

            var sortButton = itemView.FindViewById(Resource.Id.sortButton);
            if (sortButton != null)
            {
                sortButton.Visibility =
                    this.ViewModel.CanPerformContentSorting ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateLayout()
        {
            this.UpdateLayout(true);
        }

        private void UpdateHeaderButton(ECellType cellType)
        {
            if (m_ToolbarHeaderButton != null)
            {
                m_ToolbarHeaderButton.Visibility = ViewStates.Visible;
                m_ToolbarHeaderButton.SetImageResource(cellType switch
                {
                    ECellType.Grid => Resource.Drawable.ic_toolbar_grid,
                    ECellType.List => Resource.Drawable.ic_toolbar_list,
                    _ => throw new SwitchExpressionException(cellType),
                });
            }
        }

        /// <summary>
        /// Resolves the cell type from the view model: layout-toggling view models use their
        /// LayoutMode, table view models use List, and grid view models use Grid. Nothing is
        /// rebuilt unless the cell type or the span count differs from the current one.
        /// </summary>
        private void UpdateLayout(bool animated)
        {
            if (ViewModel == null)
            {
                return;
            }

            var cellType = ECellType.Unknown;

            if (ViewModel is IAdaptiveGridListViewModel adaptiveGridListViewModel)
            {
                cellType = adaptiveGridListViewModel.LayoutMode switch
                {
                    ELayoutMode.Grid => ECellType.Grid,
                    ELayoutMode.List => ECellType.List,
                    _ => throw new SwitchExpressionException(adaptiveGridListViewModel.LayoutMode),
                };

                UpdateHeaderButton(cellType);
            }
            else if (ViewModel is ITableViewModel)
            {
                cellType = ECellType.List;
            }
            else if (ViewModel is IGridViewModel)
            {
                cellType = ECellType.Grid;
            }

            CyreTro.Os.App.Do.Assert(cellType != ECellType.Unknown);

            bool cellTypeHasChanged = this.m_Adapter.CellType != cellType;

            // Example: with number_of_columns 3, switching from list to grid compares span count 1
            // against 3, so the layout is rebuilt even if the adapter's cell type already matched.
            bool spanCountHasChanged = m_LayoutManager.SpanCount != (cellType switch
            {
                ECellType.Grid => m_NumberOfColumns,
                ECellType.List => 1,
                _ => throw new SwitchExpressionException(cellType),
            });

            bool dataHasChanged = cellTypeHasChanged || spanCountHasChanged;
            bool isAnimated = dataHasChanged && animated;

            if (!dataHasChanged)
            {
                return;
            }

            if (cellType == ECellType.Grid)
            {
                m_LayoutManager.SpanCount = m_NumberOfColumns;
            }
            else if (cellType == ECellType.List)
            {
                m_LayoutManager.SpanCount = 1;
            }

            // The cell type is updated before the notification below, so the rebound items pick up
            // the new cell layout.
            m_Adapter.CellType = cellType;

            // An animated change rebinds every existing content item in place; otherwise the whole
            // data set is reported as changed.
            if (isAnimated)
            {
                var itemCount = m_Adapter.ItemCount;
                m_Adapter.NotifyItemRangeChanged(0, itemCount);
            }
            else
            {
                m_Adapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Returns the handle found in OnCreateView; it is null before the view has been created.
        /// </summary>
        public AlphamapHandle GetHandleView()
        {
            return m_AlphamapHandle!;
        }

        /// <summary>
        /// Maps an alphamap entry to a content index through the view model's IndexList and adds
        /// the header row count. Example: with one header row and IndexList[2] equal to 40, an
        /// entry at position 2 scrolls position 41 to the top.
        /// </summary>
        public void OnAlphamapJumpRequested(int alphamapPosition, string alphamapText)
        {
            if (ViewModel!.HasIndexList)
            {
                Do.Assert(alphamapPosition < ViewModel.IndexList.Count);
                var jumpPosition = (int)this.ViewModel.IndexList[alphamapPosition] + m_HeaderAdapter.ItemCount;
                m_LayoutManager.ScrollToPositionWithOffset(jumpPosition, 0);
            }
        }
    }

    /// <summary>
    /// Switches a child container between the browse contents and a search view, driven by the
    /// search bar's active state.
    /// </summary>
    internal class SearchableAdaptiveListGridContentView
        : ViewUtil.StateSwitchingFragment<ESearchableAdaptiveListGridContentViewState, IEndpointViewModel>,
        IPeldevioSearchBarListener
    {
        private PeldevioSearchBar m_SearchBar = null!;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.searchable_adaptive_grid_list_content_view, container, false);

            // Child fragments for each state are placed in contentContainer.
            ContainerId = Resource.Id.contentContainer;
            // The search bar is a child fragment declared in the layout, so it is looked up in the
            // child fragment manager rather than by view id.
            m_SearchBar = (PeldevioSearchBar)ChildFragmentManager.FindFragmentById(Resource.Id.searchBar)!;
            m_SearchBar.SetSearchBarListener(this);

            return rootView;
        }

        /// <summary>
        /// Every state other than Search shows the adaptive list/grid contents.
        /// </summary>
        protected override AndroidX.Fragment.App.Fragment CreateFragmentFor(ESearchableAdaptiveListGridContentViewState state)
        {
            switch (state)
            {
                case ESearchableAdaptiveListGridContentViewState.Search:
                    return new Search.SearchView();
                default:
                    return new AdaptiveListGridContentView();
            }
        }

        /// <summary>
        /// The search view gets the UPnP root's search view model, which is null for any other view
        /// model; other states receive this fragment's view model through the base class.
        /// </summary>
        protected override void SetViewModelForState(ESearchableAdaptiveListGridContentViewState state,
            AndroidX.Fragment.App.Fragment fragment, IEndpointViewModel viewModel)
        {
            switch (state)
            {
                case ESearchableAdaptiveListGridContentViewState.Search:
                    {
                        if (fragment is Search.SearchView searchView)
                        {
                            searchView.ViewModel = this.SearchViewModel;
                        }
                    }
                    break;
                default:
                    {
                        base.SetViewModelForState(state, fragment, viewModel);
                    }
                    break;
            }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action>? propertyChangeHandlers)
        {
        }

        /// <summary>
        /// Only available when the view model is a UPnP root view model; null otherwise.
        /// </summary>
        private Core.Search.ViewModels.ISearchViewModel? SearchViewModel =>
            (this.ViewModel as IUPnPRootViewModel)?.SearchViewModel;

        /// <summary>
        /// The hint is built from the page title. Nothing is set when the view model arrives before
        /// OnCreateView has found the search bar.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            if (ViewModel != null && this.m_SearchBar != null)
            {
                var hint = string.Format(Context!.GetString(Resource.String.search_endpoint),
                    this.ViewModel.PageTitle);

                this.m_SearchBar.SetHint(hint);
                this.m_SearchBar.SearchViewModel = this.SearchViewModel;
            }
        }

        /// <summary>
        /// The search view model is informed first, then the displayed child fragment is swapped;
        /// with no search view model the state still changes.
        /// </summary>
        public void OnSearchStateChanged(bool searchIsActive)
        {
            this.SearchViewModel?.CommandSetSearchActive?.ExecuteIfAble(searchIsActive);

            this.MoveToState(searchIsActive
                ? ESearchableAdaptiveListGridContentViewState.Search
                : ESearchableAdaptiveListGridContentViewState.Contents);
        }
    }
}
