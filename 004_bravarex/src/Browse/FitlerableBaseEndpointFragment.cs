/*
 * Adds a filter bar and a search button to an endpoint fragment whose view model may be able to
 * filter its contents. Subclasses name the view model properties that affect filtering. Each
 * change to those properties, and each toolbar setup, reruns UpdateFilterMode. UpdateFilterMode
 * shows the button when filtering is possible and slides the bar in only when filtering is also
 * active. Query text reaches the subclass only while a view model is present and both conditions
 * hold.
 */
using AndroidX.Transitions;
using Android.Views;
using Android.Widget;
using Android.OS;
using MvvmCross.Commands;
using bravarex.Core.Browse.ViewModels;
using bravarex.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Browse
{
    abstract class FitlerableBaseEndpointFragment<TViewModel> : BaseEndpointFragment<TViewModel>, View.IOnClickListener, SearchView.IOnQueryTextListener
        where TViewModel : INotifyPropertyChanged
    {
        private SearchView filterBar;
        private ImageButton filterButton;

        protected abstract IEnumerable<string> FilterModeViewModelProperties { get; }
        protected abstract bool CanPerformFiltering { get; }
        protected abstract bool IsFilterModeActive { get; }

        protected abstract bool OnFilterValueChanged(string newFilterTerm);
        protected abstract void OnFilterButtonPressed();

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.endpoint, container, false);
            filterBar = view.FindViewById<SearchView>(Resource.Id.FilterBar);
            filterBar.SetOnQueryTextListener(this);

            // ContainerId is pointed at the EndpointContent view inside this layout.
            ContainerId = Resource.Id.EndpointContent;

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // Registering the base handlers first keeps the state and PageTitle handlers. A
            // property name repeated in FilterModeViewModelProperties, or one that matches a base
            // key, would make Add throw.
            base.RegisterPropertyChangeHandlers(propertyChangeHandlers);

            foreach (var item in FilterModeViewModelProperties)
            {
                propertyChangeHandlers.Add(item, UpdateFilterMode);
            }
        }

        protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            base.SetupToolbar(lhs, rhs);

            filterButton = Context.CreateIconToolbarButton(global::Android.Resource.Drawable.IcMenuSearch);
            filterButton.SetOnClickListener(this);

            rhs.AddView(filterButton);

            // Running right after the button is created makes it match the current view model.
            // Property changes that arrived before setup found no button to update.
            UpdateFilterMode();
        }

        protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            if (filterButton != null)
            {
                rhs.RemoveView(filterButton);
                filterButton.Dispose();
                filterButton = null;
            }

            // Own button removed before the base teardown, reversing the order used in
            // SetupToolbar.
            base.TeardownToolbar(lhs, rhs);
        }

        public void OnClick(View v)
        {
            if(v==filterButton)
            {
                OnFilterButtonPressed();
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // Returning false while filtering is unavailable or inactive tells the SearchView the
            // text change was not handled.
            if (ViewModel == null || !CanPerformFiltering || !IsFilterModeActive) return false;

            return OnFilterValueChanged(newText);
        }

        public bool OnQueryTextSubmit(string query)
        {
            if (ViewModel == null || !CanPerformFiltering || !IsFilterModeActive) return false;

            return OnFilterValueChanged(query);
        }

        private void UpdateFilterMode()
        {

            var isFilterAvailable = CanPerformFiltering;
            var filterIsActive = IsFilterModeActive;

            if (filterBar != null)
            {
                // With both flags as bools, & gives the same result as &&. For example, filtering
                // that is available but not active gives Gone.
                var visibility = (isFilterAvailable & filterIsActive) ? ViewStates.Visible : ViewStates.Gone;

                // The slide runs only on an actual visibility change, so repeated notifications
                // with the same values do not restart the animation.
                if (visibility != filterBar.Visibility)
                {
                    var transition = new Slide((int)GravityFlags.Top);
                    transition.SetDuration(300);
                    transition.AddTarget(filterBar);
                    // BeginDelayedTransition animates the next layout change under the fragment's
                    // root view, here a 300 ms slide from the top applied to the filter bar alone.
                    TransitionManager.BeginDelayedTransition(View as ViewGroup, transition);

                    filterBar.Visibility = visibility;
                }
            }

            if (filterButton != null)
            {
                // The button depends only on availability, so it stays visible while the bar is
                // hidden and filter mode is off.
                filterButton.Visibility = (isFilterAvailable) ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
