/*
 * Base class for every onboarding screen. It declares the title, header visibility and button
 * list. Its helper adds the source to the query parameters and dispatches OnboardingMoveToNextStep
 * with this view model's RouteSegment as the current route. Disposing disposes and clears the
 * buttons.
 */
using System.Collections.Generic;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.Store;

using MvvmCross;

namespace bravarex.Core.Onboarding.ViewModel
{
    public abstract class OnboardingStepViewModelBase<TParams> : BravarexViewModelBase<TParams>, IOnboardingStepViewModel<TParams>
        where TParams : class, IBravarexViewModelParams
    {
        public abstract string Title
        {
            get;
        }

        public abstract bool ShowHeader
        {
            get;
        }

        public IList<OnboardingButton> Buttons
        {
            get;
            protected set;
        }

        protected void MoveToNextOnboardingStep(string source)
        {
            MoveToNextOnboardingStep(source, new Dictionary<string, string>());
        }

        protected void MoveToNextOnboardingStep(string source, Dictionary<string, string> newRouteQueryParams)
        {
            // Dictionary.Add throws if the caller already supplied a "source" key. The value ends
            // up in the next route's query string.
            newRouteQueryParams.Add("source", source);

            // RouteSegment is the route the middleware reads to decide where to go next.
            var action = new OnboardingMoveToNextStep(RouteSegment, newRouteQueryParams);
            var store = Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>();
            store.Dispatch(action);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var button in Buttons)
                {
                    button.Dispose();
                }
                Buttons.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
