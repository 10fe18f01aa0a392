/*
 * Onboarding page used for both the welcome step and the finished step: it inflates one shared
 * layout with a header and a message. Once a view model is set, the runtime type of that view
 * model picks which pair of string resources to show. No property handlers are registered because
 * the text depends only on that type.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using bravarex.Core.Onboarding.ViewModel;
using bravarex.ViewUtil;
using CyreTro.Os.App;

namespace bravarex.Onboarding
{
    class OnboardingStartEndView : BaseFragment<IOnboardingStepViewModel>
	{
		private TextView headerLabel;
		private TextView messageLabel;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.onboarding_welcome, container, false);

			this.headerLabel = view.FindViewById<TextView>(Resource.Id.headerLabel);
			this.messageLabel = view.FindViewById<TextView>(Resource.Id.messageLabel);

			return view;
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			// Nothing to set handlers for
		}

		/// <summary>
		/// If the labels have not been created yet, the null-conditional calls skip setting the
		/// text.
		/// </summary>
		protected override void OnViewModelSet()
		{
			var headerResourceId = 0;
			var messageResourceId = 0;

			if (ViewModel is IOnboardingWelcomeViewModel)
			{
				headerResourceId = Resource.String.text_onboarding_welcome;
				messageResourceId = Resource.String.text_onboarding_welcome_message;
			}
			else if (ViewModel is IOnboardingFinishedViewModel)
			{
				headerResourceId = Resource.String.text_onboarding_success;
				messageResourceId = Resource.String.text_onboarding_success_message;
			}
			else
			{
				// For any other view-model type the assert fires and both ids stay 0.
				Do.Assert(false, "Unknown ViewModel passed to this view.");
			}

			this.headerLabel?.SetText(headerResourceId);
			this.messageLabel?.SetText(messageResourceId);
		}
	}
}
