/*
 * Internal callback that takes a sender and its PropertyChangedEventArgs, so an object can raise
 * change notifications through its host.
 */
using System.ComponentModel;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues
{
    internal interface IConfigurationValueHostViewModel
    {
        void RaisePropertyChanged(object sender, PropertyChangedEventArgs changedArgs);
    }
}
