/*
 * One menu entry: an ERoomActionType, its display text and a route string.
 */
namespace bravarex.Core.House.ViewModels
{
    public interface IRoomAction
    {
        ERoomActionType Type { get; }
        
        string Text { get; }

        string Route { get; }
    }
}
