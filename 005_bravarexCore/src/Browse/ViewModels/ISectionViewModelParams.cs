/*
 * Parameters giving a section's content type.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public interface ISectionViewModelParams
    {
        ESectionContentType ContentType { get; }
    }
}
