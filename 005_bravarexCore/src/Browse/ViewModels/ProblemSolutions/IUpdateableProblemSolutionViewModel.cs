/*
 * A problem panel that can be told about new problems, with optional text, and can be disposed.
 */
using System;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    public interface IUpdateableProblemSolutionViewModel : IProblemSolutionsViewModel, IDisposable
    {
        void OnProblemEncountered(EProblemType problem, string problemText = null);
    }
}
