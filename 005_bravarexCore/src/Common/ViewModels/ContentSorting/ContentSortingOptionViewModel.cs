/*
 * Holds one read-only sorting choice: the title to display, an image name, and the sort option it
 * applies, all fixed at construction.
 */
namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public class ContentSortingOptionViewModel : IContentSortingOptionViewModel
    {
        public ContentSortingOptionViewModel(string title, string image, EContentSortingOption option)
        {
            Title = title;
            Image = image;
            Option = option;
        }

        public string Title { get; }
        public string Image { get; }

        public EContentSortingOption Option { get; }
    }
}
