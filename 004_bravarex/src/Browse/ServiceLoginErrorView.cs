/*
 * Error page for service login: it shows the view model's error message and offers retry and
 * logout buttons, which forward to CommandRetry and CommandLogout.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;

using bravarex.Core.Browse.ViewModels;
using bravarex.ViewUtil;
using bravarex.Core.Support;
using bravarex.Extensions;

namespace bravarex.Browse
{
    class ServiceLoginErrorView : BaseFragment<IServiceLoginViewModel>, View.IOnClickListener
    {
        private TextView? messageLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_service_login_error, container, false);
            view.FindViewById<Button>(Resource.Id.errorRetryButton).SetOnClickListener(this);
            view.FindViewById<Button>(Resource.Id.errorLogoutButton).SetOnClickListener(this);

            // Kept in a field so the ErrorMessage handler can update it later.
            messageLabel = view.FindViewById<TextView>(Resource.Id.errorMessageLabel);

            return view;
        }

        /// <summary>
        /// The handler assumes OnCreateView has already stored the label; an ErrorMessage change
        /// before then would find it null.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // The label shows the error the view model reports.
            propertyChangeHandlers.Add("ErrorMessage", () => messageLabel.Text = ViewModel.ErrorMessage);
        }

        /// <summary>
        /// Both buttons share this listener, so the view id selects the command.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.errorRetryButton)
            {
                ViewModel.CommandRetry.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.errorLogoutButton)
            {
                ViewModel.CommandLogout.ExecuteIfAble();
            }
        }
    }
}
