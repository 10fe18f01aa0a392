/*
 * Represents one registration form field whose assigned value may be translated through a mapping
 * table and is reported to a callback on every assignment. The constructor stores the fixed
 * descriptors and then assigns Value last. That order means the callback already fires once during
 * construction with the initial value.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public class RegistrationFormItem : MvxViewModel, IRegistrationFormItem
    {
        private readonly Action<string, string> onValueChangedHandler;
        private string itemValue;
        public RegistrationFormItem(ERegistrationFormItemType type, ERegistrationFormItemContentType contentType, string title, string value, List<string> options, Dictionary<string, string> mappings, string api_key, bool isRequired, Action<string, string> onValueChangedHandler, ItemVisibilityInfo visibilityInfo = null)
        {
            this.onValueChangedHandler = onValueChangedHandler;

            Type = type;
            ContentType = contentType;
            Title = title;
            Options = options;
            Mappings = mappings;
            API_key = api_key;
            IsRequired = isRequired;
            // Without visibility info the item is always displayed, with an empty parent key.
            VisibilityInfo = visibilityInfo ?? new ItemVisibilityInfo(string.Empty) { ShouldDisplay = true };
            // This must come after Mappings, API_key and the handler are set, because the setter
            // reads all three.
            Value = value;
        }

        public ERegistrationFormItemType Type { get; }
        public ERegistrationFormItemContentType ContentType { get; }
        public string Title { get; }
        public List<string> Options { get; }
        public Dictionary<string, string> Mappings { get; }
        public string API_key { get; }
        public bool IsRequired { get; }

        public ItemVisibilityInfo VisibilityInfo { get; }

        public string Value
        {
            get => itemValue;
            set
            {
                // With Mappings {"Yes": "1"}, setting "Yes" stores "1" and "No" is stored
                // unchanged. When Mappings is set, a null value makes ContainsKey throw
                // ArgumentNullException.
                if (Mappings != null)
                {
                    if (Mappings.ContainsKey(value))
                        itemValue = Mappings[value];
                    else
                        itemValue = value;
                }
                else
                {
                    itemValue = value;
                }
                // The callback receives the stored, already mapped value keyed by API_key, and it
                // fires even when the value is unchanged.
                onValueChangedHandler.Invoke(API_key, itemValue);
            }
        }
    }
}
