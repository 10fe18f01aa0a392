/*
 * Binds settings preference rows: for each ISettingsPreferenceViewModel it shows the preference as
 * text, its description, and a chosen icon when selected. Subclasses decide only how an enum value
 * becomes display text, using the TextProvider resolved from the MvvmCross container.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.Application.ViewModels;
using MvvmCross;
using CyreTro.Os.App;
using System;

namespace bravarex.Settings.Application
{
    internal abstract class PreferenceApplicationChoiceMenuAdapter<TItem> : ApplicationChoiceMenuAdapter<ISettingsPreferenceViewModel<TItem>> where TItem : Enum
    {
        /// <summary>
        /// Resolved when the adapter is constructed, so the provider must be registered with the
        /// IoC container before any adapter is created.
        /// </summary>
        protected ILocalisedTextProvider TextProvider { get; } = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

        public sealed override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var model = GetItemAt(position);
            var rootView = holder.ItemView;
            if (model is null || rootView is null)
            {
                return;
            }

            var modelLabel = rootView.FindViewById<TextView>(Resource.Id.label_settings_chooser_item_model);
            if (modelLabel is not null)
            {
                modelLabel.Text = ConvertPreference(model.Preference);
            }

            var descriptionLabel = rootView.FindViewById<TextView>(Resource.Id.label_settings_chooser_item_description);
            if (descriptionLabel is not null)
            {
                descriptionLabel.Text = model.PreferenceDescription;
            }

            var chosenIndicator = rootView.FindViewById(Resource.Id.settings_chooser_item_chosen_icon);
            if (chosenIndicator is not null)
            {
                // Invisible rather than Gone keeps the icon's space, so selected and unselected
                // rows lay out alike.
                chosenIndicator.Visibility = model.IsSelected ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        protected abstract string ConvertPreference(TItem preference);
    }
}
