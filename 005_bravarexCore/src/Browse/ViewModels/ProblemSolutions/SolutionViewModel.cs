/*
 * Each solution holds a description, the text for its resolve action and a command. The two static
 * factories decide which of these are set.
 */
using System;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    /// <summary>
    /// One suggested fix; a solution without an action has a resolve command that cannot run.
    /// </summary>
    internal class SolutionViewModel : ISolutionViewModel
    {
        private SolutionViewModel(string description, string resolveActionText, Action resolve)
        {
            Description = description;
            ResolveActionText = resolveActionText;
            // When resolve is null, CanExecute is false, and Execute is guarded by the
            // null-conditional call.
            CommandResolve = new MvxCommand(() => resolve?.Invoke(), () => resolve != null);
        }

        /// <summary>
        /// The description is null here, so HasDescription is false.
        /// </summary>
        public static SolutionViewModel WithAction(string resolveActionText, Action resolve) => new SolutionViewModel(null, resolveActionText, resolve);

        public static SolutionViewModel WithDescriptionAndAction(string description, string resolveActionText, Action resolve = null) => new SolutionViewModel(description, resolveActionText, resolve);

        public string Description { get; }
        public bool HasDescription => !string.IsNullOrEmpty(Description);
        /// <summary>
        /// This follows the text alone, so a solution with action text but no action reports true
        /// even though its command cannot run.
        /// </summary>
        public bool HasResolveAction => !string.IsNullOrEmpty(ResolveActionText);
        public string ResolveActionText { get; }
        public IMvxCommand CommandResolve { get; }
    }
}
