/*
 * Container view model for the onboarding flow. It hosts one step view model and tracks progress.
 * Its params type wraps the inner step's params and reuses their source handler and route segment;
 * the container prepares the inner step with them on initialization. A store subscription updates
 * CurrentStep and a progress fraction whenever the onboarding step changes. The subscription and
 * the inner step are disposed with the container.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.Store;

using MvvmCross;

namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingViewModelParams<T> : BravarexViewModelParams, IOnboardingViewModelParams where T : IBravarexViewModelParams
    {
        /// <summary>
        /// The source handler and route segment are taken from the inner params, so both levels
        /// report the same route.
        /// </summary>
        public OnboardingViewModelParams(T inner) : base(inner.SourceHandler, inner.RouteSegment)
        {
            Inner = inner;
        }

        public T Inner
        {
            get;
        }

        public string SourceId
        {
            get; set;
        }
    }

    public sealed class OnboardingViewModelBase<TParams> : BravarexViewModelBase<OnboardingViewModelParams<TParams>>, IOnboardingViewModel
        where TParams : class, IBravarexViewModelParams
    {
        public OnboardingViewModelBase(IOnboardingStepViewModel<TParams> innerViewModel) : base()
        {
            CurrentStep = string.Empty;
            // DistinctUntilChanged passes only changes of the step name, so progress is recomputed
            // once for each step.
            currentStepSubscription = Mvx.IoCProvider
                .Resolve<Redux.IStore<AppState>>()
                .Select(state => state.Onboarding.CurrentStep)
                .DistinctUntilChanged()
                .Subscribe(OnStepChanged);

            this.innerViewModel = innerViewModel;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                innerViewModel?.Dispose();
                innerViewModel = null;

                currentStepSubscription?.Dispose();
                currentStepSubscription = null;
            }
        }

        public string SourceId
        {
            // SourceId is read from the params, where whoever creates them sets it.
            get { return Parameters.SourceId; }
        }

        public string CurrentStep
        {
            get { return currentStep; }
            private set { SetProperty(ref currentStep, value); }
        }

        public float Progress
        {
            get { return progress; }
            private set { SetProperty(ref progress, value); }
        }

        public IOnboardingStepViewModel InnerViewModel
        {
            get { return innerViewModel; }
        }

        public override void OnInitialized()
        {
            innerViewModel.Prepare(Parameters.Inner);
        }

        private void OnStepChanged(string step)
        {
            CurrentStep = step;

            // pos is the step's one-based position. For example, with four steps and the step at
            // index 1, pos is 2 and Progress is 0.5. A step not in the list gives count + 1, so
            // Progress exceeds 1.
            int pos = OnboardingRouter.OnboardingSteps.TakeWhile(s => s != step).Count() + 1;
            int count = OnboardingRouter.OnboardingSteps.Count();
            Progress = (float)pos / (float)count;
        }

        private string currentStep;
        private float progress;

        private IDisposable currentStepSubscription;
        private IOnboardingStepViewModel<TParams> innerViewModel;
    }
}
