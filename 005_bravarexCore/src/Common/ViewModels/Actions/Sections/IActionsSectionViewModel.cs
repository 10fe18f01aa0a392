/*
 * A public bindable section has a title and a list of actions. The internal owned variant can
 * rebuild its actions from datums or from a preset and its source, and can switch its endpoint id.
 */
using bravarex.Core.Common.ViewModels.Actions.Model;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    public interface IActionsSectionViewModel : INotifyPropertyChanged
    {
        string Title { get; }

        IReadOnlyList<IUiAction> Actions { get; }
    }

    internal interface IOwnedActionsSectionViewModel : IActionsSectionViewModel, INotifyPropertyChanged
    {
        void UpdateActionsFor(IEnumerable<IMediaDatum> datums);

        void UpdateActionsFor(string source, IMediaPreset preset);

        void UpdateMediaEndpointId(string newEndpointId);
    }
}
