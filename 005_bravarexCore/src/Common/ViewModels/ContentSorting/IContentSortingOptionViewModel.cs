/*
 * One sort choice as it is shown: a title, an image, and the enum value it selects.
 */
namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public interface IContentSortingOptionViewModel
    {
        string Title { get; }

        string Image { get; }

        EContentSortingOption Option { get; }
    }
}
