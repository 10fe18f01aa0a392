/*
 * Inputs for the sorting view model: the container datum whose content is sorted and an int array
 * of option tag ids.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public interface IContentSortingViewModelParams : IBravarexViewModelParams
    {
        IMediaDatum ContainerDatum { get; }

        int[] OptionTagIds { get; }
    }
}
