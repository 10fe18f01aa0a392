/*
 * Cell widths used for grid layouts.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum EGridStyle
    {
        StandardCells,
        WideCells,
        UltraWideCells
    }
}
