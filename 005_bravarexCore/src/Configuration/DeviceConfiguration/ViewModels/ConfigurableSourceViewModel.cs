/*
 * Represents one source of a device on the configuration screen, combining an editable name and a
 * visibility flag. Two child value view models hold the editing state. They forward their property
 * changes here through RaisePropertyChanged(object, ...), which renames them to this class's
 * properties using the two static maps. The owner pushes device state in through the two
 * On...ConfigurationChanged methods, and edits arrive through NewName and NewVisibility.
 * CommandSaveChanges commits the edits, which calls back the owner with the system name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    class ConfigurableSourceViewModel : MvxViewModel, IConfigurableSourceViewModel, IConfigurationValueHostViewModel
    {
        private readonly Action onNameOrVisibilityChanged;

        private readonly StringConfigurationValueViewModel nameConfigurationViewModel;
        private readonly EnumConfigurationValueViewModel visibilityConfigurationViewModel;

        /// <summary>
        /// Keys are the child's property names and values are the names raised on this view model.
        /// "MinLength" and "MaxLength" match the string child's properties. Child properties
        /// missing from the map, such as RequiresReboot, are not raised.
        /// </summary>
        private static readonly Dictionary<string, string> kNamePropertyMap = new Dictionary<string, string>
        {
            {nameof(IConfigurationValueViewModel<string>.NewValue), nameof(NewName)},
            {nameof(IConfigurationValueViewModel<string>.IsValid), nameof(IsNameValid)},
            {nameof(IConfigurationValueViewModel<string>.HasChanged), nameof(HasNameChanged)},
            {"MinLength", nameof(MinimumRoomNameLength)},
            {"MaxLength", nameof(MaximumRoomNameLength)}
        };

        private static readonly Dictionary<string, string> kVisibilityPropertyMap = new Dictionary<string, string>
        {
            {nameof(IConfigurationValueViewModel<int>.NewValue), nameof(NewVisibility)},
            {nameof(IConfigurationValueViewModel<int>.HasChanged), nameof(HasVisibilityChanged)}
        };
        
        public ConfigurableSourceViewModel(
            string deviceMacAddress,
            string sourceType,
            string sourceSystemName,
            Action onNameOrVisibilityChanged, /* update stuff rendering this VM */
            Action<string, string> onNameCommitted,
            Action<string, bool> onVisibilityCommitted)
        {
            Type = sourceType;
            SystemName = sourceSystemName;
            DeviceMacAddress = deviceMacAddress;
            
            this.onNameOrVisibilityChanged = onNameOrVisibilityChanged;

            this.nameConfigurationViewModel = new StringConfigurationValueViewModel(this,
                newName => onNameCommitted.Invoke(SystemName, newName));

            // Any committed value other than kInvisible counts as visible, so the owner receives
            // true for 1 and also for any other allowed non-zero value.
            this.visibilityConfigurationViewModel = new EnumConfigurationValueViewModel(this,
                enumValue =>
                {
                    var visible = enumValue != EnumConfigurationValueViewModel.kInvisible;
                    onVisibilityCommitted.Invoke(SystemName, visible);
                }
            );

            // Each part is committed separately, and the name only when it is also valid, so one
            // save can send zero, one or two changes to the owner.
            this.CommandSaveChanges = new MvxCommand(() =>
            {
                if (this.HasNameChanged && this.IsNameValid)
                {
                    this.nameConfigurationViewModel.CommandCommitChanges.Execute();
                }

                if (this.HasVisibilityChanged)
                {
                    this.visibilityConfigurationViewModel.CommandCommitChanges.Execute();
                }
            });
        }

        public string Type { get; }

        public string SystemName { get; }
        
        public string DeviceMacAddress { get; }

        /// <summary>
        /// Bundles visibility and name validity so a view can bind one property. Both setters raise
        /// it because the child's own notifications are renamed to other properties.
        /// </summary>
        public (bool, bool) SourceState => new(this.NewVisibility, this.IsNameValid);

        public string NewName
        {
            get => this.nameConfigurationViewModel.NewValue;
            set
            {
                this.nameConfigurationViewModel.NewValue = value;
                RaisePropertyChanged(nameof(SourceState));
                // Lets the owner re-check whether its save command is enabled after each edit.
                this.onNameOrVisibilityChanged?.Invoke();
            }
        }

        public bool IsNameValid => this.nameConfigurationViewModel.IsValid;
        
        public bool HasNameChanged => this.nameConfigurationViewModel.HasChanged;

        public int MinimumRoomNameLength => this.nameConfigurationViewModel.MinLength;

        public int MaximumRoomNameLength => this.nameConfigurationViewModel.MaxLength;

        public bool NewVisibility
        {
            // True only for kVisible. Any other value, including the int.MinValue placeholder
            // before state arrives, reads as hidden.
            get => this.visibilityConfigurationViewModel.NewValue == EnumConfigurationValueViewModel.kVisible;
            set
            {
                var intValue = value ? EnumConfigurationValueViewModel.kVisible : EnumConfigurationValueViewModel.kInvisible;
                this.visibilityConfigurationViewModel.NewValue = intValue;
                RaisePropertyChanged(nameof(SourceState));
                this.onNameOrVisibilityChanged?.Invoke();
            }
        }

        public bool HasVisibilityChanged => this.visibilityConfigurationViewModel.HasChanged;
        public IMvxCommand CommandRefresh { get; }
        public IMvxCommand CommandSaveChanges { get; }

        /// <summary>
        /// Each read builds a new command that flips NewVisibility through its setter, so the usual
        /// notifications and owner callback follow.
        /// </summary>
        public IMvxCommand ToggleVisibility => new MvxCommand(() => this.NewVisibility = !NewVisibility);

        /// <summary>
        /// Called by the children instead of raising their own events. A sender that is neither
        /// child, or a property absent from its map, raises nothing; for example, the name child's
        /// IsValid becomes IsNameValid.
        /// </summary>
        public void RaisePropertyChanged(object sender, PropertyChangedEventArgs changedArgs)
        {
            Dictionary<string, string> propertyMap = new Dictionary<string, string>();
            if (sender == this.nameConfigurationViewModel)
                propertyMap = kNamePropertyMap;
            else if (sender == this.visibilityConfigurationViewModel)
                propertyMap = kVisibilityPropertyMap;

            if (propertyMap.TryGetValue(changedArgs.PropertyName, out var mappedPropertyName))
            {
                this.RaisePropertyChanged(mappedPropertyName);
            }
        }

        public void OnNameConfigurationChanged(string currentValue, int minLength, int maxLength, bool requiresReboot)
        {
            this.nameConfigurationViewModel.UpdateState(new StringConfigurationValueState(currentValue, minLength, maxLength, requiresReboot));
        }

        public void OnVisibilityConfigurationChanged(int currentValue, IReadOnlyList<int> allowedValues, bool requiresReboot)
        {
            // Builds a value-to-text table from the allowed list; for example, [0, 1] becomes {0:
            // "0", 1: "1"}. Dictionary.Add throws on a repeated value.
            var validValues = new Dictionary<int, string>(allowedValues.Count);

            foreach (var allowedValue in allowedValues)
            {
                validValues.Add(allowedValue, allowedValue.ToString());
            }
            
            this.visibilityConfigurationViewModel.UpdateState(new EnumConfigurationValueState(currentValue, validValues, requiresReboot));
        }
    }
}
