/*
 * Holds visibility-style integer settings. A state record carries the device's current value, its
 * allowed values and a reboot flag. The view model takes the first current value as its starting
 * edit and treats a value as valid only if it is among the allowed keys.
 */
using System;
using System.Collections.Generic;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues
{
    public class EnumConfigurationValueState
    {
        public EnumConfigurationValueState(int currentValue, IReadOnlyDictionary<int, string> allowedValues, bool requiresReboot)
        {
            this.CurrentValue = currentValue;
            this.AllowedValues = allowedValues;
            this.RequiresReboot = requiresReboot;
        }

        public int CurrentValue { get; }
        public IReadOnlyDictionary<int, string> AllowedValues { get; }
        public bool RequiresReboot { get; }
    }

    class EnumConfigurationValueViewModel : ConfigurationValueViewModelBase<int, EnumConfigurationValueState>
    {
        /// <summary>
        /// Placeholder meaning no state has arrived yet. It is replaced by the first state's
        /// current value and never again.
        /// </summary>
        private const int kInitialValue = int.MinValue;

        public const int kVisible = 1;
        public const int kInvisible = 0;
        
        private int currentConfigAppValue;
        private bool hasInitiallyChanged;

        private IReadOnlyDictionary<int, string> allowedValues;

        public EnumConfigurationValueViewModel(IConfigurationValueHostViewModel viewModelHost, Action<int> onCommit) : base(viewModelHost, kInitialValue, onCommit)
        {
        }

        protected override void OnStateChanged(EnumConfigurationValueState newState)
        {
            this.currentConfigAppValue = newState.CurrentValue;
            // Example: a first state with current 1 and allowed {0, 1} sets NewValue to 1. The
            // validation that setter triggers still sees the older allowed values, and the base
            // class re-validates after this method returns. Later states only move the comparison
            // value, keeping the user's edit.
            if (this.NewValue == kInitialValue && !this.hasInitiallyChanged)
            {
                this.NewValue = this.currentConfigAppValue;
                this.hasInitiallyChanged = true;
            }

            this.allowedValues = newState.AllowedValues;
            this.RequiresReboot = newState.RequiresReboot;
        }

        protected override bool UpdateHasChanged()
        {
            // Has changed if our new value doesn't match config value. Don't want to flash green tick straight away or if value is changed back to config value.
            return !(this.NewValue == this.currentConfigAppValue);
        }

        protected override bool Validate(int newValue)
        {
            return this.allowedValues != null && this.allowedValues.ContainsKey(newValue);
        }
    }
}
