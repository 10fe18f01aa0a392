/*
 * One section inside a sectioned page, adding content type, pin and view-more.
 */
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    public interface ISectionViewModel : IEndpointViewModel
    {
        ESectionContentType ContentType { get; }

        IMvxCommand CommandPin { get; }

        IMvxCommand CommandViewMore { get; }

        string ViewMoreTitle { get; }
    }
}
