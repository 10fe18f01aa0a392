/*
 * Four strings handed to the edit view model: endpoint id, playlist id, and the current name and
 * description, whose names match the view model's Current properties.
 */
namespace bravarex.Core.Common.ViewModels.ModifyPlaylistMetadata
{
    public interface IModifyPlaylistMetadataViewModelParams : IBravarexViewModelParams
    {
        string EndpointId { get; }

        string PlaylistId { get; }

        string CurrentName { get; }

        string CurrentDescription { get; }
    }
}
