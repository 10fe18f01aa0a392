using bravarex.Core.Common.ViewModels;
using System.Linq;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Gets a view model from their tag.
    /// </summary>
    interface IViewModelRegistry
    {
        /// <summary>
        /// Whether the registry contains the given tag.
        /// </summary>
        public bool Contains(string tag);

        /// <summary>
        /// Gets a viewmodel using its tag.
        /// </summary>
        IBravarexViewModel GetViewModelWithTag(string tag);

        /// <summary>
        /// Adds a viewmodel under its tag.
        /// </summary>
        void AddViewModel(string tag, IBravarexViewModel viewModel);

        /// <summary>
        /// Removes the given viewmodel from the registry.
        /// </summary>
        void RemoveAndDisposeViewModel(string tag);
    }
}
