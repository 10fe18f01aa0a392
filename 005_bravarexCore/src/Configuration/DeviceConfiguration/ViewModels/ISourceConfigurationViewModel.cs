/*
 * Lists a device's configurable sources as a read-only list of IConfigurableSourceViewModel,
 * together with the image, state message and ViewModelState for the page. The page-level commands
 * take no parameters, while each source also carries its own CommandSaveChanges.
 */
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public interface ISourceConfigurationViewModel : IBravarexViewModel
    {
        string DeviceUdn { get; }

        string DeviceImageUrl { get; }

        bool IsUsingHiresProductImage { get; }

        IReadOnlyList<IConfigurableSourceViewModel> Sources { get; }

        string StateMessage { get; }

        ESourceConfigurationViewModelState ViewModelState { get; }

        IMvxCommand CommandRetry { get; }

        IMvxCommand CommandCancel { get; }

        IMvxCommand CommandSave { get; }
        
        IMvxCommand CommandCloseOpenActions { get; }
    }
}
