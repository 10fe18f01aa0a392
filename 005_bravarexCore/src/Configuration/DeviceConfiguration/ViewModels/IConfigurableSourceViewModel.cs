/*
 * Editable settings for one source: a name edit and a visibility flag, each with its own
 * HasChanged property, plus a name validity check and the length limits. SourceState returns the
 * disabled and invisible flags together as one named tuple. ToggleVisibility, CommandRefresh and
 * CommandSaveChanges are parameterless actions.
 */
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues;
using teldaBex.DeviceConfiguration;
using System.ComponentModel;
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public interface IConfigurableSourceViewModel : INotifyPropertyChanged
    {
        string Type { get; }

        string SystemName { get; }

        string DeviceMacAddress { get; }

        string NewName { get; set; }

        /// <summary>
        /// IsNameValid and HasNameChanged are separate flags, so a view can tell a changed but
        /// invalid name apart.
        /// </summary>
        bool IsNameValid { get; }

        bool HasNameChanged { get; }
        
        int MinimumRoomNameLength { get; }

        int MaximumRoomNameLength { get; }

        bool NewVisibility { get; set; }

        bool HasVisibilityChanged { get; }

        ( bool isDisabled, bool isInvisible ) SourceState { get; }
        
        IMvxCommand ToggleVisibility { get; }
        
        IMvxCommand CommandRefresh { get; }

        IMvxCommand CommandSaveChanges { get; }
    }
}
