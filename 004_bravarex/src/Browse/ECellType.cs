/*
 * Kinds of cell layout: an unknown default, grid cells and list cells.
 */
namespace bravarex.Browse
{
    internal enum ECellType
    {
        Unknown,
        Grid,
        List
    }
}
