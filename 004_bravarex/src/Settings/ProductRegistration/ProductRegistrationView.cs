/*
 * Product registration screen: a read-only list of product info, a form of registration items, a
 * submit button, a busy spinner and a result message. Property-change handlers push view-model
 * state into the two adapters and the views, and several properties share UpdateContainers, so the
 * form, spinner and message are laid out from the same three values. The submit button calls no
 * command directly; it rewrites the last form item's value when that item is a Button type. The
 * user's locale country is passed to the view model once it is set.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.Extensions;
using bravarex.Settings.ProductRegistration;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Settings.ProductRegistration
{
    internal class ProductRegistrationView : BaseFragment<IProductRegistrationViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Both adapters are created once per fragment instance with the fragment's Context and
        /// reused when the view is inflated again.
        /// </summary>
        private ProductRegistrationFormAdapter formAdapter;
        private ProductRegistrationDeviceListAdapater deviceListAdapter;

        private View formContainer;
        private View busySpinner;
        private Button submitButton;
        private TextView messageLabel;
        private View messageContainer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragment_settings_product_registration, container, attachToRoot: false);

            var scrollView = rootView.FindViewById<NestedScrollView>(Resource.Id.product_registration_scroll);
            scrollView.ConfigureNowPlayingBarPadding();

            var productInfoRecycler = rootView.FindViewById<RecyclerView>(Resource.Id.product_registration_info_recycler);
            productInfoRecycler.SetLayoutManager(new LinearLayoutManager(base.Context, LinearLayoutManager.Vertical, reverseLayout: false));
            deviceListAdapter ??= new(base.Context);
            productInfoRecycler.SetAdapter(deviceListAdapter);

            var recyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.product_registration_form_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(base.Context, LinearLayoutManager.Vertical, reverseLayout: false));
            formAdapter ??= new(base.Context);
            recyclerView.SetAdapter(formAdapter);

            submitButton = rootView.FindViewById<Button>(Resource.Id.text_button_product_registration_submit);
            submitButton.SetOnClickListener(this);

            formContainer = rootView.FindViewById(Resource.Id.form_container);
            messageContainer = rootView.FindViewById(Resource.Id.message_container);
            messageLabel = rootView.FindViewById<TextView>(Resource.Id.label_message);

            busySpinner = rootView.FindViewById(Resource.Id.product_registration_busy_spinner);

            return rootView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.ProductInfos), UpdateDeviceList);
            propertyChangeHandlers.Add(nameof(ViewModel.VisibleRegistrationFormItems), UpdateForm);
            propertyChangeHandlers.Add(nameof(ViewModel.CanSubmit), UpdateSubmitButton);
            propertyChangeHandlers.Add(nameof(ViewModel.IsSubmitting), UpdateContainers);
            // IsSubmitting and SubmittedSuccessfully share one handler because the three
            // containers depend on both.
            propertyChangeHandlers.Add(nameof(ViewModel.SubmittedSuccessfully), UpdateContainers);
            propertyChangeHandlers.Add(nameof(ViewModel.SubmissionMessage), UpdateMessage);
            // Message text and error state both feed UpdateMessage, which also refreshes the
            // containers because message visibility depends on the text.
            propertyChangeHandlers.Add(nameof(ViewModel.SubmissionDidError), UpdateMessage);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            var locale = Context.GetUsersCurrentLocale();
            // The user's current locale supplies the country code the view model stores as
            // UserRegionCountryCode; Context must be available when the view model is set.
            ViewModel.UserRegionCountryCode = locale.Country;
        }

        private void UpdateDeviceList()
        {
            if (deviceListAdapter is not null)
            {
                deviceListAdapter.DeviceList = ViewModel.ProductInfos;
            }
        }

        private void UpdateForm()
        {
            if (formAdapter is not null)
            {
                // ConfigureFormItems runs before the items are read, so the adapter receives the
                // list as it stands after configuration.
                ViewModel.ConfigureFormItems();
                formAdapter.Collection = ViewModel.VisibleRegistrationFormItems;
            }
        }

        private void UpdateSubmitButton()
        {
            if (submitButton is not null)
            {
                submitButton.Enabled = ViewModel.CanSubmit;
            }
        }

        /// <summary>
        /// While submitting, only the spinner shows. After a successful submission with a message,
        /// the form and spinner are Gone and the message shows. After a failed submission with a
        /// message, the form and the message both show.
        /// </summary>
        private void UpdateContainers()
        {
            if (formContainer is not null)
            {
                bool visible = !ViewModel.IsSubmitting && !ViewModel.SubmittedSuccessfully;
                formContainer.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }

            if (messageContainer is not null)
            {
                bool visible = !string.IsNullOrEmpty(ViewModel.SubmissionMessage) && !ViewModel.IsSubmitting;
                messageContainer.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }

            if (busySpinner is not null)
            {
                busySpinner.Visibility = ViewModel.IsSubmitting ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateMessage()
        {
            if (messageLabel is not null)
            {
                messageLabel.Text = ViewModel.SubmissionMessage;
                // Error messages use the linnred colour resource and other messages the text_text
                // colour.
                messageLabel.SetTextColor(ViewModel.SubmissionDidError
                    ? ContextCompat.GetColorStateList(base.Context, Resource.Color.linnred)
                    : ContextCompat.GetColorStateList(base.Context, Resource.Color.text_text));
            }

            // Needed because SubmissionMessage is not registered to UpdateContainers, yet message
            // visibility depends on it.
            UpdateContainers();
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.text_button_product_registration_submit)
            {
                // Requires at least one visible form item, as Last throws
                // InvalidOperationException on an empty sequence.
                var choicePrompt = ViewModel.VisibleRegistrationFormItems.Last();
                if (choicePrompt.Type is Core.Settings.ProductRegistration.ViewModels.ERegistrationFormItemType.Button)
                {
                    // Clearing Value first makes the next assignment a change even when Value
                    // already equals Title, so a setter that skips equal values still sees a new
                    // value.
                    choicePrompt.Value = null;
                    choicePrompt.Value = choicePrompt.Title;
                }
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
