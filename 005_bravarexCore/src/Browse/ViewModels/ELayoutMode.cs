/*
 * Grid or list presentation of browse content.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum ELayoutMode
    {
        Grid,
        List
    }
}
