/*
 * Shared editing logic for one configuration value. It holds the user's pending value, recomputes
 * whether that differs from the device's value and whether it is valid, and enables a commit
 * command only when both hold. Subclasses supply the comparison, validation and state intake, and
 * UpdateState or a NewValue change re-runs them. All property notifications are handed to a host
 * instead of being raised here.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues
{

    internal abstract class ConfigurationValueViewModelBase<TValue, TState> : MvxViewModel,
        IInternalConfigurationValueViewModel<TValue, TState>
    {
        private readonly IConfigurationValueHostViewModel viewModelHost;

        private TValue newValue;
        private bool isValid;
        private bool hasChanged;
        private bool requiresReboot;

        public ConfigurationValueViewModelBase(
            IConfigurationValueHostViewModel hostViewModel,
            TValue initialValue,
            Action<TValue> onCommit)
        {
            this.viewModelHost = hostViewModel;
            this.newValue = initialValue;

            this.CommandCommitChanges = new MvxCommand(() => onCommit.Invoke(this.NewValue),
                (() => HasChanged && IsValid));
        }

        public TValue NewValue
        {
            get => this.newValue;
            set
            {
                // SetProperty returns false for an equal value, so reassigning the same value
                // skips the recomputation.
                if (SetProperty(ref this.newValue, value))
                {
                    UpdateViewModel();
                }
            }
        }

        public bool IsValid
        {
            get => this.isValid;
            private set => SetProperty(ref this.isValid, value);
        }

        public bool HasChanged
        {
            get => this.hasChanged;
            private set => SetProperty(ref this.hasChanged, value);
        }

        public bool RequiresReboot
        {
            get => this.requiresReboot;
            protected set => SetProperty(ref this.requiresReboot, value);
        }

        public IMvxCommand CommandCommitChanges { get; }

        public void UpdateState(TState newState)
        {
            // State is applied first so the change and validity checks run against the new device
            // value and limits. OnStateChanged may itself set NewValue, which triggers an extra
            // recomputation before this one.
            OnStateChanged(newState);
            UpdateViewModel();
        }

        private void UpdateViewModel()
        {
            this.HasChanged = UpdateHasChanged();
            this.IsValid = Validate(this.NewValue);
            // Refreshes the commit command's enabled state after HasChanged and IsValid have been
            // updated.
            this.CommandCommitChanges.RaiseCanExecuteChanged();
        }
        
        protected abstract bool UpdateHasChanged();
        protected abstract bool Validate(TValue newValue);
        protected abstract void OnStateChanged(TState newState);

        /// <summary>
        /// Hands property changes to the host, which raises them under its own mapped names
        /// </summary>
        protected sealed override MvxInpcInterceptionResult InterceptRaisePropertyChanged(
            PropertyChangedEventArgs changedArgs)
        {
            viewModelHost.RaisePropertyChanged(this, changedArgs);
            return MvxInpcInterceptionResult.DoNotRaisePropertyChanged;
        }
    }
}
