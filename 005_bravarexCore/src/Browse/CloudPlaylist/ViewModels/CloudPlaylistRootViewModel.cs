/*
 * Supplies the root list view for cloud playlists, along with its delete and rename commands. The
 * parameter class fixes the cloud playlist endpoint id and an empty secondary id around the
 * caller's route and tag. Each command turns user input into actions dispatched to the store, and
 * each action carries localised success and failure messages. The view model itself only
 * dispatches and does not edit any list directly.
 */
using System;
using System.Collections;
using System.Linq;

using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;

using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Browse.CloudPlaylist.ViewModels
{
    public class RenamePlaylistPayload : IRenamePlaylistPayload
    {
        public RenamePlaylistPayload(IMediaDatum playlistDatum, string newName)
        {
            PlaylistDatum = playlistDatum;
            NewName = newName;
        }

        public IMediaDatum PlaylistDatum { get; private set; }

        /// <summary>
        /// Unlike PlaylistDatum, the name can still be set publicly after construction.
        /// </summary>
        public string NewName { get; set; }
    }

    public class CloudPlaylistRootViewModelParams : ListAdaptiveGridListViewModelParams, ICloudPlaylistRootViewModelParams
    {
        public CloudPlaylistRootViewModelParams(string sourceHandler, string routeSegment, uint tagId)
            : base(
                sourceHandler,
                routeSegment,
                global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId,
                string.Empty, //hosting purely MediaEndpoint based stuff
                tagId,
                false,
                true,
                true,
                true)
        {
        }
    }

    public class CloudPlaylistRootViewModel : AdaptiveGridListViewModel, ICloudPlaylistRootViewModel
    {
        public CloudPlaylistRootViewModel() : base(null)
        {
            CommandDeletePlaylists = new MvxCommand<IEnumerable>(payload =>
            {
                // Each selected item gets its own DeleteAction, so deleting three playlists
                // dispatches three actions. Cast throws if an item is not an IMediaDatum.
                foreach (var datum in payload.Cast<IMediaDatum>())
                {
                    store.Dispatch(new DeleteAction(MediaEndpointId, datum, textProvider.Text("Action.Playlist.Delete.Success", "Playlist deleted"), textProvider.Text("Action.Playlist.Delete.Failure", "Failed to delete playlist")));
                }
            });

            CommandRenamePlaylist = new MvxCommand<RenameCommandParameters>(payload =>
            {
                // A culture-aware result of zero means the name did not change, so nothing is
                // dispatched. A change in case alone, such as "Jazz" to "jazz", still counts as a
                // rename because the comparison is case-sensitive.
                if (String.Compare(payload.FromName, payload.ToName, StringComparison.CurrentCulture) == 0)
                {
                    return;
                }

                // The update carries only the playlist title entry, set to the new name.
                var update = new MediaMetadata();
                update.Add(tagManager.Playlist.Title, payload.ToName, false);

                store.Dispatch(new ModifyAction(MediaEndpointId, payload.Datum, update, textProvider.Text("Action.Playlist.Rename.Success", "Playlist renamed"), textProvider.Text("Action.Playlist.Rename.Failure", "Failed to rename playlist")));
            });
        }

        public IMvxCommand<IEnumerable> CommandDeletePlaylists { get; private set; }
        public IMvxCommand<RenameCommandParameters> CommandRenamePlaylist { get; private set; }
    }
}
