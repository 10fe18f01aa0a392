/*
 * Passes source handler and route segment straight to the base parameters, adding only a settable
 * PresentedFromMainView flag.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.TorneLio.ViewModels;

public class TorneLioViewModelParams : BravarexViewModelParams, ITorneLioViewModelParams
{
    public TorneLioViewModelParams(string sourceHandler, string routeSegment) : base(sourceHandler, routeSegment)
    {
    }

    public bool PresentedFromMainView { get; set; }
}
