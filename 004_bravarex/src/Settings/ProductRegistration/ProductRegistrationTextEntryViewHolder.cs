/*
 * Binds a free-text form item to a row whose root view is itself an EditText. Every text change
 * and editor action is copied back into the item's Value. The text watcher and editor listener are
 * attached once in the constructor and always write to whichever item is bound at that moment.
 * Bind sets the hint, text and keyboard type from the item.
 */
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;
using Android.Runtime;
using Android.Widget;
using Android.Text;
using Android.Views.InputMethods;
using Android.Views;

namespace bravarex.Settings.ProductRegistration {
    internal class ProductRegistrationTextEntryViewHolder : PeldevioRecyclerViewViewHolder, ITextWatcher, TextView.IOnEditorActionListener {
        public ProductRegistrationTextEntryViewHolder(View itemView) : base(itemView) {
            var editText = (EditText)ItemView;
            editText.AddTextChangedListener(this);
            editText.SetOnEditorActionListener(this);
        }

        public void Bind(IRegistrationFormItem item) {
            // The item is attached before SetText. The change event fired by SetText therefore
            // writes the same value back into this item rather than into the item bound before it.
            currentlyBoundItem = item;
            var editText = (EditText)ItemView;
            // Required items get a leading asterisk; for example, the title Email becomes "*
            // Email".
            editText.Hint = string.Format(item.IsRequired ? "* {0}" : "{0}", item.Title);
            editText.SetText(item.Value, TextView.BufferType.Normal);

            // Content types without their own case here fall back to plain text input.
            editText.InputType = item.ContentType switch {
                ERegistrationFormItemContentType.Name => InputTypes.ClassText | InputTypes.TextVariationPersonName,
                ERegistrationFormItemContentType.Email => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                ERegistrationFormItemContentType.Postcode => InputTypes.ClassText | InputTypes.TextVariationPostalAddress,
                _ => InputTypes.ClassText,
            };
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) {
            if(currentlyBoundItem != null) {
                currentlyBoundItem.Value = ((EditText)ItemView).Text;
            }
        }

        public void AfterTextChanged(IEditable s) {}

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) {}

        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e) {
            if(currentlyBoundItem != null) {
                currentlyBoundItem.Value = v.Text;
            }
            // Returning false leaves the default handling of the editor action in place.
            return false;
        }

        private IRegistrationFormItem currentlyBoundItem;
    }
}
