using bravarex.Core.Common.ViewModels;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings
{
    /// <summary>
    /// Prepares a view model with its parameters and hands it back, so a route can build and return it in one expression.
    /// </summary>
    internal static class ViewModelParamsExtensions
    {
        public static IMvxViewModel WithParams<TParams>(this MvxViewModel<TParams> viewModel, TParams parameters)
        {
            viewModel.Prepare(parameters);
            return viewModel;
        }

        /// <summary>
        /// Default parameters: only the handler and the route segment.
        /// </summary>
        public static IMvxViewModel WithParams<TParams>(this MvxViewModel<TParams> viewModel, string sourceHandler, string routeSegment)
        {
            return viewModel.WithParams((TParams)(object)new DefaultViewModelParams(sourceHandler, routeSegment));
        }

        public static IMvxViewModel WithParams<TParams>(this MvxViewModel<TParams> viewModel, string sourceHandler, string routeSegment, TParams parameters)
        {
            return viewModel.WithParams(parameters);
        }
    }
}
