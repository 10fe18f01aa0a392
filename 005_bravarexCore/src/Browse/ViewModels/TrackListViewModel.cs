/*
 * Drives a track list for a media datum such as a playlist. OnInitialized decides once whether the
 * list is an editable user playlist. That flag gates the delete and move commands, which dispatch
 * RemoveAction or MoveAction to the store, and it feeds CanEditContents. CanEditContents is
 * re-announced whenever the snapshot or filter mode changes.
 */
using bravarex.Core.Browse.Store;
using bravarex.Core.Common;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Support.Extensions;
using MvvmCross.Commands;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.Browse.ViewModels
{
    public class TrackListViewModelParams : BrowseEndpointViewModelParams, ITrackListViewModelParams
    {
        /// <summary>
        /// The title is always empty, and track artwork is off by default, unlike the other browse
        /// parameter types.
        /// </summary>
        public TrackListViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId,
                                    IMediaDatum datum, bool hasSubTitle, bool hasDescription, bool showTrackArtwork = false, bool showTrackNumbers = true)
                                : base(sourceHandler, routeSegment, mediaEndpointId, string.Empty,
                                false, datum, showTrackArtwork, showTrackNumbers)
        {
            HasSubTitle = hasSubTitle;
            HasDescription = hasDescription;
        }

        public bool HasSubTitle { get; private set; }
        public bool HasDescription { get; private set; }
    }

    public class TrackListViewModel : EndpointViewModel<TrackListViewModelParams>, ITrackListViewModel
    {
        /// <summary>
        /// Set only in OnInitialized, so the edit commands and CanEditContents read false until
        /// then.
        /// </summary>
        private bool isEditableUserPlaylist;

        public TrackListViewModel()
        {
            // With no datum this falls back to the base play command; with a datum it browses into
            // that datum instead of playing it, and its can-execute check follows the same split.
            CommandPlay = new MvxCommand<IMediaDatum>(datum => 
                { 
                    if (datum == null)
                    {
                        base.CommandPlay.Execute();
                        return;
                    }

                    this.CommandBrowse.Execute(datum);
                },
                datum =>
                {
                    if (datum != null)
                    {
                        return this.CommandBrowse.CanExecute(datum);

                    }
                    
                    return base.CommandPlay.CanExecute();
            });

            CommandDeleteTrackItem = new MvxCommand<System.Collections.IEnumerable>(
                itemsToRemove =>
                {
                    // Convert IEnumerable to IEnumerable<IMediaDatum>
                    List<IMediaDatum> datumsForRemoval = new();
                    // Items that are not IMediaDatum are dropped here, although the can-execute
                    // check rejects any list containing them.
                    foreach (var item in itemsToRemove) 
                    {
                        if (item is IMediaDatum datum)
                        {
                            datumsForRemoval.Add(datum);
                        }
                    }

                    // An empty selection passes AllItemsAreMediaDatums, so this early return keeps
                    // an empty RemoveAction from being dispatched.
                    if (datumsForRemoval.Count == 0)
                    {
                        return;
                    }

                    // Success and failure messages are resolved now and carried inside the action.
                    store.Dispatch(new RemoveAction(MediaEndpointId, Datum, datumsForRemoval,
                        textProvider.Text("Action.Playlist.DeleteTrack.Success", "Track deleted"),
                        textProvider.Text("Action.Playlist.DeleteTrack.Failure", "Failed to delete track from playlist")));
                },
                (IEnumerable items) => isEditableUserPlaylist && AllItemsAreMediaDatums(items));

            // Can only execute for an editable playlist when ToIndex differs from FromIndex and
            // every item is IMediaDatum; a move from index 4 to index 4 is rejected.
            CommandMoveTrackItems = new MvxCommand<MoveCommandParameters>(
                parameters =>
                {
                    // Cast throws for any item that is not IMediaDatum.
                    var movingItems = parameters.Items.Cast<IMediaDatum>();

                    // The move position is given by AfterIndex.
                    store.Dispatch(new MoveAction(MediaEndpointId, Datum, movingItems, parameters.AfterIndex,
                        textProvider.Text("Action.Playlist.Move.Success", "Track(s) moved"),
                        textProvider.Text("Action.Playlist.Move.Failure", "Failed to move track(s)")));
                },
                parms => isEditableUserPlaylist && parms.ToIndex != parms.FromIndex && AllItemsAreMediaDatums(parms.Items));
        }
        public override void OnInitialized()
        {
            base.OnInitialized();
            // A null Datum or a missing playlist-type tag gives a null string, which TryParse
            // rejects, so the fallback below is used.
            var playlistTypeString = Datum?[tagManager.Playlist.PlaylistType]?.Value;
            if (Enum.TryParse(playlistTypeString, out EPlaylistType playlistType))
            {
                // Editable only when the type is User and the extension check on Datum passes; any
                // other parsed type makes it read-only.
                isEditableUserPlaylist = playlistType == EPlaylistType.User && Datum.IsTidalOrQobuz();
            }
            else
            {
                // With no parseable type, only the cloud playlists endpoint counts as editable.
                isEditableUserPlaylist = MediaEndpointId == global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;
            }
        }
        protected override void UpdateSnapshot(IVirtualSnapshot<IMediaDatum> newSnapshot, IEnumerable<uint> alphamap)
        {
            base.UpdateSnapshot(newSnapshot, alphamap);
            // Both properties may depend on the new snapshot, so bindings are told to re-read
            // them.
            this.RaisePropertyChanged("Datum");
            this.RaisePropertyChanged("CanEditContents");
        }

        public IMvxCommand CommandPlay { get; }

        public IMvxCommand<MoveCommandParameters> CommandMoveTrackItems { get; }

        public IMvxCommand<IEnumerable> CommandDeleteTrackItem { get; }

        public bool HasSubTitle { get { return Parameters.HasSubTitle; } }

        public bool HasDescription { get { return Parameters.HasDescription; } }

        /// <summary>
        /// CanEditContents reads FilterModeActive, so every change has to announce it too.
        /// </summary>
        public override bool FilterModeActive
        {
            get => base.FilterModeActive;
            set
            {
                base.FilterModeActive = value;
                this.RaisePropertyChanged("CanEditContents");
            }
        }

        /// <summary>
        /// True only for an editable playlist in its natural order (sort Default or None) with
        /// filter mode off; sorting by any other option, or filtering, disables editing.
        /// </summary>
        public bool CanEditContents
        {
            get
            {
                if (isEditableUserPlaylist)
                {
                    if (CurrentContentSortOption == EContentSortingOption.Default ||
                        CurrentContentSortOption == EContentSortingOption.None)
                    {
                        return !FilterModeActive;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true for an empty collection and false at the first item that is not
        /// IMediaDatum.
        /// </summary>
        private static bool AllItemsAreMediaDatums(IEnumerable items)
        {
            foreach (var item in items)
            {
                if (item is not IMediaDatum)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
