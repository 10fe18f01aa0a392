/*
 * Keeps view models by tag and owns them: removing a view model disposes it. Adding a tag that is
 * already present throws ArgumentException, and looking up an unknown tag returns null. Removing
 * an unknown tag writes a log entry instead of throwing. A null tag makes the dictionary calls
 * throw.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using meldaTo;

namespace bravarex.ViewUtil
{
    class ViewModelRegistry : IViewModelRegistry
    {
        private readonly Dictionary<string, Core.Common.ViewModels.IBravarexViewModel> viewModelLookup = new Dictionary<string, Core.Common.ViewModels.IBravarexViewModel>();

        #region IViewModelRegistry
        public bool Contains(string tag)
        {
            return viewModelLookup.ContainsKey(tag);
        }

        public Core.Common.ViewModels.IBravarexViewModel GetViewModelWithTag(string tag)
        {
            if(viewModelLookup.TryGetValue(tag, out var viewModel))
            {
                return viewModel;
            }
            return null;
        }

        public void AddViewModel(string tag, Core.Common.ViewModels.IBravarexViewModel viewModel)
        {
            if(viewModelLookup.ContainsKey(tag))
            {
                throw new ArgumentException();
            }

            viewModelLookup.Add(tag, viewModel);
        }

        public void RemoveAndDisposeViewModel(string tag)
        {
            if (viewModelLookup.TryGetValue(tag, out var viewModel))
            {
                // The entry is removed before disposal, so the tag is gone even if Dispose throws.
                viewModelLookup.Remove(tag);
                viewModel.Dispose();
            }
            else
            {
                Mvx.IoCProvider.Resolve<ILog>().With("ViewModelRegistry", "RemoveAndDisposeViewModel").Write("Unable to find ViewModel with tag '{0}'", tag);
            }
        }

        #endregion
    }
}
