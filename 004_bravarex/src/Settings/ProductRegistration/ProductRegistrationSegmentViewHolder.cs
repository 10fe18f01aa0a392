/*
 * Shows a form item with two or three choices as radio buttons and writes the chosen option's text
 * back into the item's Value. The constructor attaches this holder as the listener of all three
 * buttons once. Bind then fills in labels and checked states, and OnCheckedChanged maps whichever
 * button became checked to an option index.
 */
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.ProductRegistration {
    internal class ProductRegistrationSegmentViewHolder : PeldevioRecyclerViewViewHolder, CompoundButton.IOnCheckedChangeListener {
        public ProductRegistrationSegmentViewHolder(View itemView) : base(itemView) {
            currentlyBoundItem = null;

            ItemView.FindViewById<RadioButton>(Resource.Id.FirstOption)
                .SetOnCheckedChangeListener(this);
            ItemView.FindViewById<RadioButton>(Resource.Id.SecondOption)
                .SetOnCheckedChangeListener(this);

            var tertiaryOption = ItemView.FindViewById<RadioButton>(Resource.Id.ThirdOption);

            tertiaryOption.SetOnCheckedChangeListener(this);
        }

        public void Bind(IRegistrationFormItem item) {
            // The item is cleared first, because the Checked assignments below fire
            // OnCheckedChanged. While it is null those events cannot write into either the old
            // item or the new one. It is attached again at the end.
            currentlyBoundItem = null;
            ItemView.FindViewById(Resource.Id.RequiredIndicatorImage).Visibility = item.IsRequired ? ViewStates.Visible : ViewStates.Gone;
            ItemView.FindViewById<TextView>(Resource.Id.OptionsLabel).Text = item.Title;
            // Bind needs at least two options. A third button is shown only when there are exactly
            // three.
            ItemView.FindViewById<RadioButton>(Resource.Id.FirstOption).Text = item.Options[0];
            ItemView.FindViewById<RadioButton>(Resource.Id.SecondOption).Text = item.Options[1];
            ItemView.FindViewById<RadioButton>(Resource.Id.FirstOption).Checked = Equals(item.Value, item.Options[0]);
            ItemView.FindViewById<RadioButton>(Resource.Id.SecondOption).Checked = Equals(item.Value, item.Options[1]);

            var tertiaryOption = ItemView.FindViewById<RadioButton>(Resource.Id.ThirdOption);

            if(item.Options.Count == 3) {
                tertiaryOption.Text = item.Options[2];
                tertiaryOption.Visibility = ViewStates.Visible;
            } else {
                tertiaryOption.Visibility = ViewStates.Gone;
            }
            // The third button is unchecked whenever it is hidden, so a recycled row cannot keep a
            // stale third choice.
            tertiaryOption.Checked = item.Options.Count == 3 && Equals(item.Value, item.Options[2]);

            currentlyBoundItem = item;
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked) {
            // Unchecking events are ignored, because the newly checked button reports its own
            // change.
            if(!isChecked || currentlyBoundItem == null) {
                return;
            }

            // The index defaults to 0 for FirstOption, and ThirdOption maps to 2 only when a third
            // option exists. For example, with the options Yes, No, Maybe, checking ThirdOption
            // stores "Maybe".
            int latestId = 0;
            if(buttonView.Id == Resource.Id.SecondOption) {
                latestId = 1;
            } else if(buttonView.Id == Resource.Id.ThirdOption && currentlyBoundItem.Options.Count > 2) {
                latestId = 2;
            }

            currentlyBoundItem.Value = currentlyBoundItem.Options[latestId];
        }

        private IRegistrationFormItem currentlyBoundItem;
    }
}
