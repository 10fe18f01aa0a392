/*
 * Shared route values for screen parameters: the source handler and the route segment.
 */
namespace bravarex.Core.Common.ViewModels
{
    public interface IBravarexViewModelParams
    {
        string SourceHandler { get; }

        string RouteSegment { get; }
    }
}
