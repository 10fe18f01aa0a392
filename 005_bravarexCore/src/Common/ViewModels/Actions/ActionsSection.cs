/*
 * Immutable record of one titled section, holding its Offset and Count fixed at construction.
 */
namespace bravarex.Core.Common.ViewModels.Actions;

public class ActionsSection : IActionsSection
{
    public ActionsSection(string title, int offset, int count)
    {
        Title = title;
        Offset = offset;
        Count = count;
    }

    public string Title { get; }
    public int Offset { get; }
    public int Count { get; }
}
