using Android.Widget;
using Android.Views;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.ProductRegistration {
    /// <summary>
    /// Spinner for one form item. The selected option text becomes the item's Value.
    /// </summary>
    internal class ProductRegistrationPickerViewHolder : PeldevioRecyclerViewViewHolder, AdapterView.IOnItemSelectedListener {
        public ProductRegistrationPickerViewHolder(View itemView) : base(itemView) => ItemView.FindViewById<Spinner>(Resource.Id.OptionsSpinner).OnItemSelectedListener = this;

        public void Bind(IRegistrationFormItem item) {
            currentlyBoundItem = item;
            ItemView.FindViewById(Resource.Id.RequiredIndicatorImage).Visibility = item.IsRequired ? ViewStates.Visible : ViewStates.Gone;
            ItemView.FindViewById<TextView>(Resource.Id.CurrentValueLabel).Text = item.Title;
            var spinner = ItemView.FindViewById<Spinner>(Resource.Id.OptionsSpinner);
            // The old adapter is detached before it is disposed, so the spinner never holds a
            // disposed adapter.
            spinner.Adapter = null;
            spinnerAdapter?.Dispose();
            spinnerAdapter = null;
            spinnerAdapter = new ArrayAdapter(ItemView.Context, Resource.Layout.supporting_spinner_prompt, Resource.Id.SpinnerText, (System.Collections.IList)item.Options);
            spinner.Adapter = spinnerAdapter;
            // Value holds what an option maps to (a country's code for its name), so the option is
            // found through the mappings. IndexOf gives -1 when Value is not an option. Position 0
            // is the spinner's default, so only indexes above 0 need an explicit selection, set
            // without animation.
            int preSelectedItemIndex = item.Options.FindIndex(o => (item.Mappings?.GetValueOrDefault(o) ?? o) == item.Value);
            if(preSelectedItemIndex > 0) {
                spinner.SetSelection(preSelectedItemIndex, false);
            }
            spinner.Prompt = item.Title;
            spinner.RequestLayout();
        }

        /// <summary>
        /// This can also fire for the initial selection after a new adapter, which writes
        /// Options[position] into Value.
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id) {
            if(currentlyBoundItem == null) {
                return;
            }

            currentlyBoundItem.Value = currentlyBoundItem.Options[position];
        }

        public void OnNothingSelected(AdapterView parent) {
            currentlyBoundItem.Value = string.Empty;
        }

        private ArrayAdapter spinnerAdapter;
        private IRegistrationFormItem currentlyBoundItem;
    }
}
