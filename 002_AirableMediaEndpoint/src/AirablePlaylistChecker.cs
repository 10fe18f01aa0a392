/*
 * Answers playlist capability questions for a service by checking whether a media item's metadata
 * carries a non-empty value under the matching playlist tag from the tag manager. Null metadata, a
 * missing tag or an empty value all give false, and playlist details are never reported as
 * modifiable.
 */
namespace Airable.MediaEndpoint
{
  using CyreTro.MediaEndpoint.Support;
  using CyreTro.Os.App;

  public class AirablePlaylistChecker : IMediaEndpointPlaylistsChecker
  {
    private readonly ITagManager tagManager;
    private readonly IBrowseTreeSupport browseTreeSupport;

    public AirablePlaylistChecker(string airableServiceId, ITagManager tagManager)
    {
      ServiceId            = airableServiceId;
      this.tagManager      = tagManager;
      this.browseTreeSupport = new BrowseTreeSupport(ServiceId, tagManager);
    }

    #region IMediaEndpointPlaylistsChecker

    public string ServiceId { get; }

    public bool CanAddToPlaylist(IMediaMetadata metadata)
    {
      // Adding is allowed only when the add-to tag holds a non-empty value; the null-conditional
      // chain turns null metadata or a missing tag into false.
      var addToPlaylistId = metadata?[this.tagManager.Playlist.AddTo]?.Value;
      return string.IsNullOrEmpty(addToPlaylistId) == false;
    }

    public bool CanItemBeRemovedFromPlaylist(IMediaMetadata item)
    {
      var playlistId = item?[this.tagManager.Playlist.RemoveFrom]?.Value;
      return string.IsNullOrEmpty(playlistId) == false;
    }

    public bool CanModifyPlaylistDetails(IMediaMetadata item)
    {
      // Unconditionally false, whatever the item holds.
      return false;
    }

    public bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata)
    {
      var deletableId = metadata?[this.tagManager.Playlist.Delete]?.Value;
      return string.IsNullOrEmpty(deletableId) == false;
    }

    #endregion    
  }
}
