/*
 * Onboarding parameters, adding SourceId on top of the base view-model parameters.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingViewModelParams : IBravarexViewModelParams
    {
        string SourceId { get; }
    }
}
