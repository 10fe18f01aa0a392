/*
 * Base parameters for action screens, adding a snapshot source id.
 */
namespace bravarex.Core.Common.ViewModels.Actions
{
    public interface IActionsViewModelParams : IBravarexViewModelParams
    {
        string SnapshotSourceId { get; }
    }
}
