/*
 * Binds one section row of a browse list: a header, a nested recycler showing the section's items,
 * and pin, view-more, retry and sort buttons. The constructor gives each holder its own
 * SectionContentAdapter, sharing the tag manager passed in, and routes every button click to this
 * holder, which forwards it to the matching view model command. Property change handlers map view
 * model property names to updaters that push the snapshot, content type, browse and actions
 * commands into the nested adapter, choose a layout manager by content type, and show the content,
 * busy, error or retry views according to the endpoint state.
 */
using AndroidX.RecyclerView.Widget;

using Android.Views;
using Android.Widget;

using CyreTro.Os.App;
using bravarex.Core.Browse.ViewModels;
using bravarex.Extensions;
using System.Collections.Generic;
using System;
using bravarex.ViewUtil;
using bravarex.Core.Common.ViewModels;
using Android.Content;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;

namespace bravarex.Browse
{
	class SectionViewHolder : PeldevioRecyclerViewViewHolder<ISectionViewModel>, View.IOnClickListener
	{
		/// <summary>
		/// Created once per holder and kept when the holder is bound to another section; only its
		/// data and commands are replaced.
		/// </summary>
		private SectionContentAdapter adapter;

		public SectionViewHolder(View itemView, ITagManager tagManager) : base(itemView)
		{
			adapter = new SectionContentAdapter(tagManager);
			var recyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.SectionContent);
			recyclerView.SetAdapter(adapter);

			// The null-conditional lets layouts that lack a button skip it without failing.
			itemView.FindViewById(Resource.Id.PinButton)?.SetOnClickListener(this);
			itemView.FindViewById(Resource.Id.ViewMoreButton)?.SetOnClickListener(this);
			itemView.FindViewById(Resource.Id.RetryHost)?.SetOnClickListener(this);
			itemView.FindViewById(Resource.Id.SorttingButton)?.SetOnClickListener(this);
		}

		/// <summary>
		/// One listener serves all four buttons, so the view id decides which command runs.
		/// </summary>
		public void OnClick(View v)
		{
			if (v.Id == Resource.Id.PinButton)
			{
				ViewModel.CommandPin.ExecuteIfAble();
			}
			else if (v.Id == Resource.Id.ViewMoreButton)
			{
				ViewModel.CommandViewMore.ExecuteIfAble();
			}
			else if (v.Id == Resource.Id.RetryHost)
			{
				ViewModel.CommandRetry.ExecuteIfAble();
			}
			else if (v.Id == Resource.Id.SorttingButton)
			{
				ViewModel.CommandShowSortingOptions.ExecuteIfAble();
			}
		}


		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			// Keys are matched against property names as strings, so a renamed view model property
			// silently stops updating its view.
			propertyChangeHandlers.Add("PageSubtitle", () => UpdateHeader());
			propertyChangeHandlers.Add("CommandPin", () => UpdatePinButton());
			propertyChangeHandlers.Add("ContentType", () => UpdateSectionContents());
			// Both content type and snapshot changes rebuild the nested list, since either can
			// change its layout or data.
			propertyChangeHandlers.Add("Snapshot", () => UpdateSectionContents());
			propertyChangeHandlers.Add("CommandBrowse", () => UpdateBrowseCommand());
			propertyChangeHandlers.Add("EndpointViewModelState", () => UpdateOnStateChange());
			propertyChangeHandlers.Add("CommandShowActions", () => UpdateActionsCommand());
			propertyChangeHandlers.Add("CanPerformContentSorting", () => UpdateSortingButton());
		}

		private void UpdateHeader()
		{
			var headerText = ItemView.FindViewById<TextView>(Resource.Id.SectionHeader);
			headerText.Text = ViewModel.PageSubtitle;
		}

		private void UpdatePinButton()
		{
			var pinButton = ItemView.FindViewById(Resource.Id.PinButton);
			if (pinButton != null)
			{
				// The button reflects CanExecute only at the time the CommandPin property changes.
				pinButton.Enabled = ViewModel.CommandPin.CanExecute();
			}
		}

		private void UpdateActionsCommand()
		{
			if (adapter != null)
			{
				adapter.CommandActions = ViewModel.CommandShowActions;
			}
		}

		private void UpdateSectionContents()
		{
			if (adapter != null)
			{
				// Collection is set before ContentType on the nested adapter.
				adapter.Collection = ViewModel.Snapshot;
				adapter.ContentType = ViewModel.ContentType;
			}

			var recyclerView = ItemView.FindViewById<RecyclerView>(Resource.Id.SectionContent);
			// Container, WideContainer, UltraWideContainer and Bubble get a single horizontal row;
			// DeezerMix and DeezerUpsell keep whatever layout manager the recycler already has;
			// every other type gets a horizontal grid with two rows, so items fill top and bottom
			// before moving right.
			switch (ViewModel.ContentType)
			{
				case ESectionContentType.Container:
				case ESectionContentType.WideContainer:
				case ESectionContentType.UltraWideContainer:
				case ESectionContentType.Bubble:
					recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context, LinearLayoutManager.Horizontal, false));
					break;
				case ESectionContentType.DeezerMix:
				case ESectionContentType.DeezerUpsell:
					break;
				default:
					recyclerView.SetLayoutManager(new GridLayoutManager(recyclerView.Context, 2, LinearLayoutManager.Horizontal, false));
					break;
			}
			// Signals a change only for the nested adapter's item at position 0.
			adapter.NotifyItemChanged(0);
		}

		private void UpdateBrowseCommand()
		{
			if (adapter != null)
			{
				adapter.OnItemClickCommand = ViewModel.CommandBrowse;
			}
		}

		private void UpdateOnStateChange()
		{
			// Each view shows for one endpoint state: Contents shows the list, Loading the busy
			// view, Error the label with the view model's message plus the retry host, Empty the
			// label with a fixed resource text; any other state hides all of them.
			var contentView = ItemView.FindViewById(Resource.Id.SectionContent);
			if (contentView != null)
			{
				contentView.Visibility = ViewModel.EndpointViewModelState == EEndpointViewModelState.Contents ? ViewStates.Visible : ViewStates.Gone;
			}

			var busyView = ItemView.FindViewById(Resource.Id.BusyHost);
			if (busyView != null)
			{
				busyView.Visibility = ViewModel.EndpointViewModelState == EEndpointViewModelState.Loading ? ViewStates.Visible : ViewStates.Gone;
			}

			var errorLabel = ItemView.FindViewById<TextView>(Resource.Id.ErrorLabelHost);
			if (errorLabel != null)
			{
				bool isInErrorState = ViewModel.EndpointViewModelState == EEndpointViewModelState.Error;
				bool isInEmptyState = ViewModel.EndpointViewModelState == EEndpointViewModelState.Empty;
				if (isInErrorState)
				{
					errorLabel.Visibility = ViewStates.Visible;
					errorLabel.Text = ViewModel.ErrorMessageText;
				}
				else if (isInEmptyState)
				{
					errorLabel.Visibility = ViewStates.Visible;
					errorLabel.SetText(Resource.String.there_is_nothing_here);
				}
				else
				{
					errorLabel.Visibility = ViewStates.Gone;
					// Clearing the text keeps an earlier error message from lingering in the
					// hidden label.
					errorLabel.Text = string.Empty;
				}
			}

			var retryHostLayout = ItemView.FindViewById(Resource.Id.RetryHost);
			if (retryHostLayout != null)
			{
				retryHostLayout.Visibility = ViewModel.EndpointViewModelState == EEndpointViewModelState.Error ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		private void UpdateSortingButton()
		{
			var sortButton = ItemView.FindViewById(Resource.Id.SorttingButton);
			if(sortButton != null)
			{
				// The sort button exists only while sorting is possible, rather than being
				// disabled.
				sortButton.Visibility = ViewModel.CanPerformContentSorting ? ViewStates.Visible : ViewStates.Gone;
			}
		}
	}
}
