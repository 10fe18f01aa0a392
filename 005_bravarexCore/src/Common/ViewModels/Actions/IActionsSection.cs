/*
 * A titled section spanning Count items starting at Offset.
 */
namespace bravarex.Core.Common.ViewModels.Actions
{
    public interface IActionsSection
    {
        string Title { get; }

        int Offset { get; }

        int Count { get; }
    }
}
