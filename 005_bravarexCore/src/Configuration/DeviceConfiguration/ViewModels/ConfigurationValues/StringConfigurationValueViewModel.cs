/*
 * Holds text settings with length limits. A state record carries the device's current text,
 * minimum and maximum length, and a reboot flag. The view model starts editing from the first
 * current text and validates blankness and length. Its MinLength and MaxLength changes are
 * forwarded to the host like other notifications.
 */
using System;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues
{
    public class StringConfigurationValueState
    {
        public StringConfigurationValueState(
            string currentValue,
            int minLength,
            int maxLength,
            bool requiresReboot)
        {
            this.CurrentValue = currentValue;
            this.MinLength = minLength;
            this.MaxLength = maxLength;
            this.RequiresReboot = requiresReboot;
        }

        public string CurrentValue { get; }
        public int MinLength { get; }
        public int MaxLength { get; }
        public bool RequiresReboot { get; }
    }

    class StringConfigurationValueViewModel : ConfigurationValueViewModelBase<string, StringConfigurationValueState>
    {
        private const string kInitialValue = "";
        private int maxLength;
        private int minLength;
        private bool hasInitiallyChanged;
        private string currentConfigAppValue;

        public StringConfigurationValueViewModel(
            IConfigurationValueHostViewModel viewModelHost,
            Action<string> onCommit) : base(viewModelHost, kInitialValue, onCommit)
        {
        }

        public int MaxLength
        {
            get => this.maxLength;
            private set => SetProperty(ref this.maxLength, value);
        }

        public int MinLength
        {
            get => this.minLength;
            private set => SetProperty(ref this.minLength, value);
        }
        
        /// <summary>
        /// A null state changes nothing here, though the base class still recomputes. The
        /// empty-string placeholder is replaced only by the first state, so a user who later clears
        /// the field keeps the empty text.
        /// </summary>
        protected override void OnStateChanged(StringConfigurationValueState newState)
        {
            if (newState != null)
            {
                this.currentConfigAppValue = newState.CurrentValue;
                if (this.NewValue == kInitialValue && !this.hasInitiallyChanged)
                {
                    this.NewValue = this.currentConfigAppValue;
                    this.hasInitiallyChanged = true;
                }
                
                this.MinLength = newState.MinLength;
                this.MaxLength = newState.MaxLength;
                this.RequiresReboot = newState.RequiresReboot;
            }
        }

        protected override bool UpdateHasChanged()
        {
            // Uses ordinal string comparison, so a case-only difference such as "tv" versus "TV"
            // counts as changed.
            return NewValue != this.currentConfigAppValue;
        }
        
        /// <summary>
        /// Limits are inclusive: with MinLength 1 and MaxLength 10, "Kitchen" passes, while "   "
        /// and an 11-character name fail. Before any state arrives both limits are 0, so every
        /// non-blank value fails.
        /// </summary>
        protected override bool Validate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            if (value.Length < this.MinLength)
            {
                return false;
            }

            if (value.Length > this.MaxLength)
            {
                return false;
            }

            return true;
        }
    }
}
