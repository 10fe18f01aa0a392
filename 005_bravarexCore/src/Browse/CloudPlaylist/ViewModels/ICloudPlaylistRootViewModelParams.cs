/*
 * Cloud playlist root parameters, adding no members to the adaptive grid list parameters.
 */
using bravarex.Core.Browse.ViewModels;

namespace bravarex.Core.Browse.CloudPlaylist.ViewModels
{
    public interface ICloudPlaylistRootViewModelParams : IAdaptiveGridListViewModelParams
    {
    }
}
