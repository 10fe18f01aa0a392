namespace bravarex.Core.Browse.ViewModels.MediaEndpointCells
{
    /// <summary>
    /// Marker for the radio presets row, so the view can give it its own cell.
    /// </summary>
    public interface IRadioPresetsCellViewModel : IMediaEndpointCellViewModel
    {
    }

    /// <summary>
    /// Marker for the cloud playlists row.
    /// </summary>
    public interface ICloudPlaylistsCellViewModel : IMediaEndpointCellViewModel
    {
    }
}
