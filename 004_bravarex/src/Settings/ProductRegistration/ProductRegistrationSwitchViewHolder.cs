/*
 * Shows a yes/no form item as a Switch and stores its checked state in the item's Value as the
 * text of a bool.
 */
using Android.Widget;
using Android.Views;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.ProductRegistration {
    internal class ProductRegistrationSwitchViewHolder : PeldevioRecyclerViewViewHolder, CompoundButton.IOnCheckedChangeListener {
        public ProductRegistrationSwitchViewHolder(View itemView) : base(itemView) => ItemView.FindViewById<Switch>(Resource.Id.QuestionSwitch).SetOnCheckedChangeListener(this);

        public void Bind(IRegistrationFormItem item) {
            // The item is attached before Checked is set. If that assignment flips the switch, the
            // listener writes "True" or "False" back into this same item.
            currentlyBoundItem = item;
            ItemView.FindViewById(Resource.Id.RequiredIndicatorImage).Visibility = item.IsRequired ? ViewStates.Visible : ViewStates.Gone;
            var switchView = ItemView.FindViewById<Switch>(Resource.Id.QuestionSwitch);
            switchView.Text = item.Title;
            // Only the exact text of bool.TrueString, "True", turns the switch on. Any other
            // Value, including null, leaves it off.
            switchView.Checked = item.Value == bool.TrueString;
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked) {
            if(currentlyBoundItem != null) {
                // bool.ToString yields "True" or "False", which matches the test made in Bind.
                currentlyBoundItem.Value = isChecked.ToString();
            }
        }

        private IRegistrationFormItem currentlyBoundItem;
    }
}
