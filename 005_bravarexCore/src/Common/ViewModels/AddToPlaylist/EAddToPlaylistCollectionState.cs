/*
 * Two enums: collection progress, which ends as either complete or failed, and the six display
 * states of a per-service playlist panel.
 */
namespace bravarex.Core.Common.ViewModels.AddToPlaylist
{
    public enum EAddToPlaylistCollectionState
    {
        Initial,
        Collecting,
        CollectionComplete,
        CollectionFailed,
    }

    public enum EServiceViewModelState
    {
        Loading,
        Error,
        Empty,
        NeedsLogin,
        PlaylistsAvailable,
        CreateNewForm
    }
}
