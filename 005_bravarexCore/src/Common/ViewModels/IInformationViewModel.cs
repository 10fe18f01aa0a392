/*
 * The information screen contract: a flag for fetching further information, header artwork, the
 * metadata and its endpoint id, sections and detail values, and commands to show the artwork or to
 * dismiss.
 */
using bravarex.Core.Common.ViewModels.Information;
using MvvmCross.Commands;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Core.Common.ViewModels
{
    public interface IInformationViewModel : IBravarexViewModel, INotifyPropertyChanged
    {
        bool FetchingFurtherInformation { get; }

        string HeaderArtworkUri { get; }

        IMediaMetadata Metadata { get; }

        string MediaEndpointId { get; }

        IReadOnlyList<IInformationSection> Sections { get; }

        IReadOnlyList<IInformationValue> Details { get; }

        IMvxCommand CommandShowArtworkView { get; }

        IMvxCommand CommandDismiss { get; }
    }

}
