/*
 * Busy page shown during service login: it inflates its layout and makes the progress bar visible,
 * and it reacts to no view model property.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using bravarex.Core.Browse.ViewModels;
using bravarex.ViewUtil;
using AndroidX.Lifecycle;
using bravarex.Extensions;
using bravarex.Core.Support;

namespace bravarex.Browse
{
    class ServiceLoginBusyView : BaseFragment<IServiceLoginViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.view_service_login_busy, container, false);
            // The layout must contain this progress bar, or setting its visibility throws.
            var progressBar = rootView.FindViewById(Resource.Id.busyProgressBar);
            // The progress bar is shown while this busy view is displayed.
            progressBar.Visibility = ViewStates.Visible;
            return rootView;
        }

        /// <summary>
        /// No handlers: nothing on this page depends on the view model.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) {}
    }
}
