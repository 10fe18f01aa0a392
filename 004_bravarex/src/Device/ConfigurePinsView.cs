/*
 * Shows pins in a two-column grid with Delete and Shuffle buttons and a status message, all driven
 * by an IPinConfigurationViewModel. OnCreateView inflates the layout, caches the views and button
 * tints, and attaches the list adapter. After that, named view-model properties are routed to
 * update methods that refresh the adapter, the buttons or the message. Button taps go to the view
 * model's delete and shuffle commands, while the adapter handles row taps and drags. Through
 * IDialogDisplayedContent the fragment also exposes a title and a close action.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System.Collections.Generic;

namespace bravarex.Device
{
    [MvxFragmentPresentation]
    internal class ConfigurePinsView : BaseFragment<IPinConfigurationViewModel>, View.IOnClickListener, IDialogDisplayedContent
    {
        private TextView deleteButtonLabel;
        private ImageView deleteButtonIcon;
        private View deleteButtonContainer;
        private TextView shuffleButtonLabel;
        private ImageView shuffleButtonIcon;
        private View shuffleButtonContainer;
        private RecyclerView pinList;
        private TextView messageLabel;

        private ConfigurePinsListAdapter adapter;
        /// <summary>
        /// Icon tints for the two buttons, read on each view creation and swapped by
        /// UpdateShuffleButton and UpdateDeleteButton.
        /// </summary>
        private Android.Content.Res.ColorStateList buttonEnabledTint;
        private Android.Content.Res.ColorStateList buttonDisabledTint;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            buttonEnabledTint = ContextCompat.GetColorStateList(Context, Resource.Color.button_tint_enabled);
            buttonDisabledTint = ContextCompat.GetColorStateList(Context, Resource.Color.button_tint_disabled);

            var view = inflater.Inflate(Resource.Layout.config_pins_view, container, false);

            pinList = view.FindViewById<RecyclerView>(Resource.Id.List);
            messageLabel = view.FindViewById<TextView>(Resource.Id.Message);
            deleteButtonLabel = view.FindViewById<TextView>(Resource.Id.DeleteLabel);
            deleteButtonIcon = view.FindViewById<ImageView>(Resource.Id.DeleteIcon);
            deleteButtonContainer = view.FindViewById(Resource.Id.Delete);
            shuffleButtonLabel = view.FindViewById<TextView>(Resource.Id.ShuffleLabel);
            shuffleButtonIcon = view.FindViewById<ImageView>(Resource.Id.ShuffleIcon);
            shuffleButtonContainer = view.FindViewById(Resource.Id.Shuffle);

            // The adapter outlives a recreated fragment view, so it is built only the first time
            // but attached to each new list.
            if (adapter == null)
            {
                adapter = new ConfigurePinsListAdapter();
            }

            pinList.SetAdapter(adapter);
            pinList.SetLayoutManager(new GridLayoutManager(Context, 2));

            deleteButtonContainer.SetOnClickListener(this);
            shuffleButtonContainer.SetOnClickListener(this);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, System.Action> propertyChangeHandlers)
        {
            // Keys are view-model property names, each mapped to the method that refreshes the
            // part of the screen showing that property.
            propertyChangeHandlers.Add("ViewModelState", UpdateOnStateChange);
            propertyChangeHandlers.Add("PinCollection", UpdateAdapter);
            propertyChangeHandlers.Add("NumberToShuffle", UpdateShuffleButton);
            propertyChangeHandlers.Add("NumberToDelete", UpdateDeleteButton);
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                // ParentViewModel is set before Collection because the adapter's binding and click
                // handlers read it without a null check.
                adapter.ParentViewModel = ViewModel;
                adapter.Collection = ViewModel.PinCollection;
            }
        }

        private void UpdateShuffleButton()
        {
            // Example: NumberToShuffle 3 gives the label "Shuffle (3)", an enabled container and
            // the enabled tint; 0 or less gives plain "Shuffle", a disabled container and the
            // disabled tint.
            var anyShufflable = ViewModel.NumberToShuffle > 0;

            // Each view is null-checked, so a view missing from the layout or not yet looked up in
            // OnCreateView is skipped.
            if (shuffleButtonLabel != null)
            {
                shuffleButtonLabel.Text = anyShufflable ? $"Shuffle ({ViewModel.NumberToShuffle})" : "Shuffle";
            }

            if (shuffleButtonContainer != null)
            {
                shuffleButtonContainer.Enabled = anyShufflable;
            }

            if (shuffleButtonIcon != null)
            {
                ImageViewCompat.SetImageTintList(shuffleButtonIcon, anyShufflable ? buttonEnabledTint : buttonDisabledTint);
            }
        }

        private void UpdateDeleteButton()
        {
            // Same rule as the shuffle button: a positive NumberToDelete, say 2, shows "Delete
            // (2)" and enables the button.
            var anyDeletable = ViewModel.NumberToDelete > 0;

            if (deleteButtonLabel != null)
            {
                deleteButtonLabel.Text = anyDeletable ? $"Delete ({ViewModel.NumberToDelete})" : "Delete";
            }

            if (deleteButtonContainer != null)
            {
                deleteButtonContainer.Enabled = anyDeletable;
            }

            if (deleteButtonIcon != null)
            {
                ImageViewCompat.SetImageTintList(deleteButtonIcon, anyDeletable ? buttonEnabledTint : buttonDisabledTint);
            }
        }

        private void UpdateOnStateChange()
        {
            // The four listed states each show their own message; any other state maps to an empty
            // string, which hides the label below.
            var labelText = ViewModel.ViewModelState switch
            {
                EPinConfigurationViewModelState.Waiting => Context.GetString(Resource.String.progress_connecting_to_speaker),
                EPinConfigurationViewModelState.Error => Context.GetString(Resource.String.connect_to_speaker_error),
                EPinConfigurationViewModelState.Unsupported => Context.GetString(Resource.String.rooms_pins_unsupported),
                EPinConfigurationViewModelState.Empty => Context.GetString(Resource.String.rooms_pins_none),
                _ => string.Empty,
            };

            if (messageLabel != null)
            {
                messageLabel.Text = labelText;

                var labelVisible = !string.IsNullOrEmpty(labelText);

                messageLabel.Visibility = labelVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void OnClick(View v)
        {
            // These ids belong to the two button containers that OnCreateView registers; clicks
            // from any other view are ignored.
            if (v.Id == Resource.Id.Delete)
            {
                ViewModel.CommandDeleteSelected.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.Shuffle)
            {
                ViewModel.CommandToggleShuffleSelected.ExecuteIfAble();
            }
        }

        /// <summary>
        /// Both members use null-conditional access, so with no view model DialogTitle is null and
        /// OnClose does nothing.
        /// </summary>
        public string DialogTitle => ViewModel?.PageTitle;

        public System.Action OnClose => () => ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();
    }
}
