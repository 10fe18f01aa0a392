/*
 * One suggested solution: an optional description and an optional resolve action with its text and
 * command, each gated by a Has flag.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    public interface ISolutionViewModel
    {
        string Description { get; }

        bool HasDescription { get; }

        bool HasResolveAction { get; }

        string ResolveActionText { get; }

        IMvxCommand CommandResolve { get; }
    }
}
