/*
 * Parameter object that passes the source handler and route segment to its base and adds a
 * settable flag.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class ApplicationViewModelParams : BravarexViewModelParams, IApplicationViewModelParams
  {
    public ApplicationViewModelParams(string sourceHandler, string routeSegment)
      : base(sourceHandler, routeSegment)
    {
    }
    /// <summary>
    /// Defaults to false; the constructor never sets it, so callers assign it after construction.
    /// </summary>
    public bool PresentedFromMainView { get; set; }
  }
}
