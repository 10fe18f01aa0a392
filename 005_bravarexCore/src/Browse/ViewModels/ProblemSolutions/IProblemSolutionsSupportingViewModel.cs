/*
 * Members a screen must expose to support problem solutions: an endpoint id and a retry command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    public interface IProblemSolutionsSupportingViewModel : IBravarexViewModel
    {
        string MediaEndpointId { get; }

        IMvxCommand CommandRetry { get; }
    }
}
