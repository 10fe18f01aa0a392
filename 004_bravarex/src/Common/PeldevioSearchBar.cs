/*
 * Fragment wrapping an AppCompat SearchView and a hint label that covers it while search is
 * inactive. It forwards query text and editing focus to an attached search view model and reports
 * active/inactive changes to a listener. It also installs a handler on the view model so the model
 * can push text back into the bar. Search counts as active while the SearchView is expanded rather
 * than iconified; after start, clicks and close the fragment recomputes this, tells the listener
 * and toggles the hint.
 */
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using System.Collections.Generic;
using bravarex.Core.Search.ViewModels;
using bravarex.Extensions;
using Java.Lang;
using CyreTro.Os.App;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace bravarex.Common
{
	[Register("uk.co.peldevio.Peldevio.SearchBar")]
	public class PeldevioSearchBar : Fragment, View.IOnClickListener, View.IOnFocusChangeListener, SearchView.IOnCloseListener, SearchView.IOnQueryTextListener
	{
		/// <summary>
		/// Used by OnClose to run the state update through the main executor.
		/// </summary>
		private readonly Runnable updateStateRunnable;

		private TextView? searchHint;
		private SearchView? searchBar;
		private IPeldevioSearchBarListener? listener;
		private ISearchViewModel? searchViewModel;

        public PeldevioSearchBar()
		{
            updateStateRunnable = new Runnable(NotifySearchStateChanged);
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.PeldevioSearchBar, container, false);
			searchBar = view.FindViewById<SearchView>(Resource.Id.SearchBar);
			searchHint = view.FindViewById<TextView>(Resource.Id.SearchHint);

			searchBar.SetOnClickListener(this);
			searchBar.SetOnSearchClickListener(this);
			searchBar.SetOnCloseListener(this);
			searchBar.SetOnQueryTextListener(this);
			searchBar.SetOnQueryTextFocusChangeListener(this);
			searchHint.SetOnClickListener(this);

			return view;
		}


        /// <summary>
        /// Setting this detaches the text-update handler from the previous view model and installs
        /// it on the new one.
        /// </summary>
        public ISearchViewModel? SearchViewModel
        {
            get { return searchViewModel; }
            set { OnSearchViewModelChanged(value); }
        }

        public void SetVisiblity(bool isVisible)
		{
            if (View != null)
            {
                View.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

		internal void SetSearchBarListener(IPeldevioSearchBarListener listener)
		{
			this.listener = listener;
		}

		public bool IsSearchActive
		{
			get
			{
				return searchBar != null && !searchBar.Iconified;
			}
		}

		public void SetHint(string? hint)
		{
            if (searchHint != null)
            {
                searchHint.Text = hint;
            }
		}

		/// <summary>
		/// Disables the search bar and every nested child view, found by a breadth-first walk, and
		/// also disables the hint.
		/// </summary>
		public void SetFixedQueryMode()
		{
			if (searchBar != null)
			{
				searchBar.Enabled = false;

                Queue<View> children = new Queue<View>(4);
				children.Enqueue(searchBar);

				while (children.Count > 0)
				{
					View? child = children.Dequeue();

					if (child != null)
					{
						child.Enabled = false;

						if (child is ViewGroup viewGroup)
						{
							for (int i = 0; i < viewGroup.ChildCount; ++i)
							{
								children.Enqueue(viewGroup.GetChildAt(i)!);
							}
						}
					}
				}
			}

			if (searchHint != null)
			{
				searchHint.Enabled = false;
			}
		}

		public override void OnStart()
		{
			base.OnStart();

			NotifySearchStateChanged();
		}

		public void OnClick(View? v)
		{
			// Both the bar and the hint expand the search when tapped, then report the new state.
			if (v!.Id == Resource.Id.SearchBar || v!.Id == Resource.Id.SearchHint)
			{
				if (searchBar!.Iconified == true)
				{
					searchBar.Iconified = false;
				}

				NotifySearchStateChanged();
			}
        }

		public bool OnClose()
		{
			// The state update goes through the main executor instead of running inline. Returning
			// false lets the SearchView carry out its default close behaviour.
			ContextCompat.GetMainExecutor(Context!)!.Execute(updateStateRunnable);
            return false;
        }

		/// <summary>
		/// Focus on the bar marks the start or end of editing on the view model.
		/// </summary>
		public void OnFocusChange(View? v, bool hasFocus)
		{
			if (v!.Id == Resource.Id.SearchBar)
            {
				if (hasFocus)
                {
					SearchViewModel?.CommandOnSearchEditingStarted.ExecuteIfAble();
                }
				else
                {
					SearchViewModel?.CommandOnSearchEditingStopped.ExecuteIfAble();
                }
            }
        }

        /// <summary>
        /// Only an empty query is pushed to the view model, which clears the search; non-empty text
        /// waits for submit. Returning true for empty text marks that change as handled.
        /// </summary>
        public bool OnQueryTextChange(string newQuery)
        {
            bool dismissSearch = string.IsNullOrEmpty(newQuery);

            if (dismissSearch && SearchViewModel != null)
            {
                SearchViewModel.SearchText = newQuery;
            }

            return dismissSearch;
        }

        /// <summary>
        /// Stores the submitted query and clears focus from the bar. Returning true tells the
        /// SearchView the submit was handled.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            if (SearchViewModel != null)
            {
                SearchViewModel.SearchText = query;
            }

            searchBar?.ClearFocus();

            return true;
        }

        private void NotifySearchStateChanged()
		{
			listener?.OnSearchStateChanged(IsSearchActive);

            if (searchHint != null)
            {
                searchHint.Visibility = IsSearchActive ? ViewStates.Gone : ViewStates.Visible;
            }
        }

		private void OnSearchViewModelChanged(ISearchViewModel? incoming)
		{
			ISearchViewModel? oldViewModel = searchViewModel;

			if (oldViewModel != null)
			{
				oldViewModel.UpdateSearchBarTextHandler = null;
			}

			searchViewModel = incoming;

			if (searchViewModel != null)
			{
				searchViewModel.UpdateSearchBarTextHandler = UpdateSearchBar;
			}
		}

		/// <summary>
		/// Empty incoming text falls back to the view model's current SearchText. The bar is
		/// updated only while search is active, and the query is set without submitting it.
		/// </summary>
		private void UpdateSearchBar(string? incoming)
		{
            if (SearchViewModel != null)
            {
                string? searchText = string.IsNullOrEmpty(incoming) ? SearchViewModel.SearchText : incoming;

                if (IsSearchActive)
                {
                    searchBar?.SetQuery(searchText, false);
                }
            }
        }
	}
}
