/*
 * Builds the playlist actions available for one media item by asking up to two playlist checkers:
 * the one registered under the cloud playlists id and the one registered under the given endpoint
 * id. A checker that is not registered, or an endpoint id that is null or empty, leaves all of its
 * flags false. Only the endpoint checker is asked whether playlist details can be modified.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using StreamingService;

namespace bravarex.Core.Common.ViewModels.Actions.Sections;

internal static class PlaylistActionFetcher
{
  private const string kCloudPlaylistId = global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;

  public static PlaylistActionsForItem GetPlaylistActionsFor(IMediaMetadata metadata,
                                                             IMediaEndpointPlaylistManager playlistManager,
                                                             string endpointId)
  {
    // The checker is fetched only after confirming it is registered; otherwise null stands for "no
    // checker".
    var linPlaylistChecker = playlistManager.IsCheckerRegistered(kCloudPlaylistId)
                               ? playlistManager.GetCheckerFor(kCloudPlaylistId)
                               : null;

    var endpointChecker = !string.IsNullOrEmpty(endpointId)
                            ? playlistManager.IsCheckerRegistered(endpointId)
                              ? playlistManager.GetCheckerFor(endpointId)
                              : null
                            : null;

    // The first three flags come from the cloud checker and the last four from the endpoint
    // checker, in the order the constructor expects them.
    return new PlaylistActionsForItem(linPlaylistChecker?.CanAddToPlaylist(metadata) ?? false,
                                      linPlaylistChecker?.CanItemBeRemovedFromPlaylist(metadata) ?? false,
                                      linPlaylistChecker?.IsPlaylistThatCanBeDeleted(metadata) ?? false,
                                      endpointChecker?.CanAddToPlaylist(metadata) ?? false,
                                      endpointChecker?.CanItemBeRemovedFromPlaylist(metadata) ?? false,
                                      endpointChecker?.IsPlaylistThatCanBeDeleted(metadata) ?? false,
                                      endpointChecker?.CanModifyPlaylistDetails(metadata) ?? false);
  }
}
