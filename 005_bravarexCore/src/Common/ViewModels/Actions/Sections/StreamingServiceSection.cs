/*
 * Builds the list of streaming-service actions (add to playlist, remove from playlist, modify
 * details, delete playlist, favourite or unfavourite, track or artist radio) for a selection of
 * media items or for a single preset. The section title comes from the endpoint id, and an empty
 * title means the endpoint is treated as no streaming service, so updates leave the list empty.
 * Each update clears the list, checks the first item for favourite and playlist abilities, turns
 * most of them off when more than one item is given, and then creates one action per allowed
 * ability before raising a change notification for Actions. Most actions either dispatch a message
 * to the Redux store or navigate with a route string built from query parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MvvmCross.ViewModels;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Navigation;
using bravarex.Core.Browse.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.MediaEndpoint.Support;
using Redux;
using StreamingService;

namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    /// <summary>
    /// Holds one endpoint's actions for the current selection; the list is rebuilt in place by each
    /// UpdateActionsFor call rather than replaced.
    /// </summary>
    class StreamingServiceSection : MvxViewModel, IActionsSectionViewModel, IOwnedActionsSectionViewModel
    {
        private readonly IStore<AppState> store;
        private readonly ITagManager tagManager;
        private readonly IMediaDatum parentItem;
        private readonly List<IUiAction> actions;
        private readonly UiActionFactory actionFactory;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IMediaEndpointPlaylistManager playlistManager;
        private readonly IActionsSnapshotManager actionsSnapshotManager;
        private readonly IMediaEndpointFavouritesManager favouritesManager;
        private readonly IStreamingServiceAuthenticationHandler authenticationHandler;
        /// <summary>
        /// Not readonly because UpdateActionsFor can be redirected to another endpoint through
        /// UpdateMediaEndpointId.
        /// </summary>
        private string mediaEndpointId;

        public StreamingServiceSection(string mediaEndpointId, IStore<AppState> store, IMediaDatum parentItem, ITagManager tagManager, UiActionFactory actionFactory,
            ILocalisedTextProvider textProvider, IActionsSnapshotManager actionsSnapshotManager, IMediaEndpointPlaylistManager playlistManager,
            IMediaEndpointFavouritesManager favouritesManager, IStreamingServiceAuthenticationHandler authenticationHandler)
        {
            this.store = store;
            this.tagManager = tagManager;
            this.parentItem = parentItem;
            this.textProvider = textProvider;
            this.mediaEndpointId = mediaEndpointId;
            this.actionFactory = actionFactory;
            this.playlistManager = playlistManager;
            this.favouritesManager = favouritesManager;
            this.actionsSnapshotManager = actionsSnapshotManager;
            this.authenticationHandler = authenticationHandler;

            // The capacity of 4 is only a starting size; up to seven actions can be added.
            actions = new List<IUiAction>(4);

            // Title is set before any update, because IsStreamingService decides from it whether
            // any actions are built.
            Title = GetTitle(mediaEndpointId);
        }

        public string Title { get; private set; }

        public IReadOnlyList<IUiAction> Actions
        {
            get { return actions; }
        }

        public void UpdateActionsFor(IEnumerable<IMediaDatum> datums)
        {
            // ClearActions raises no change notification, so when the early return below is taken,
            // bound views are not told that the list is now empty.
            ClearActions();

            if (!IsStreamingService())
                return;

            UpdateActionsForItems(datums);
        }

        public void UpdateActionsFor(string source, IMediaPreset preset)
        {
            ClearActions();

            if (!IsStreamingService())
                return;

            // The preset is wrapped in a one-element array, and its source is passed on so that
            // add-to-playlist builds a preset snapshot instead of a datum snapshot.
            UpdateActionsForItems(new IMediaMetadata[] { preset }, source);
        }

        public void UpdateMediaEndpointId(string newEndpointId)
        {
            // Actions already built are not rebuilt here. Their delegates read this field when
            // they run, but the service list captured for add-to-playlist keeps the earlier id.
            mediaEndpointId = newEndpointId;
            Title = GetTitle(mediaEndpointId);
        }

        /// <summary>
        /// All flags start false, so an empty item sequence yields no actions apart from the empty
        /// list being announced.
        /// </summary>
        private void UpdateActionsForItems(IEnumerable<IMediaMetadata> items, string presetSource = null)
        {
            bool canFavourite = false;
            bool isFavouriteItem = false;
            bool canBeAddedToPlaylist = false;
            bool canBeAddedToKloudPlaylist = false;
            bool canModifyServicePlaylist = false;
            bool canBeRemovedFromPlaylist = false;
            bool servicePlaylistCanBeDeleted = false;
            bool isTidalOrDeezerSong = false;
            bool isTidalOrDeezerArtist = false;

            // Only the first item is inspected for abilities. The sequence is enumerated by Any,
            // First and later Count, so a lazy source runs several times.
            var metadataToCheck = items.Any() ? items.First() : null;
            if (metadataToCheck != null)
            {
                // Check FAVOURITE details.
                (canFavourite, isFavouriteItem) = GetFavouriteStateFor(metadataToCheck);

                // Check the metadata for PLAYLIST details.
                var playlistActions = PlaylistActionFetcher.GetPlaylistActionsFor(metadataToCheck, playlistManager,
                    mediaEndpointId);

                canBeAddedToPlaylist = playlistActions.CanBeAddedToServicePlaylist;
                canBeAddedToKloudPlaylist = playlistActions.CanBeAddedToKloudPlaylist;
                canModifyServicePlaylist = playlistActions.CanModifyPlaylistDetails;

                // With several items, every flag is reset except canModifyServicePlaylist and
                // isFavouriteItem, so a modify-details action for the first item can still be
                // built.
                if (items.Count() > 1)
                {
                    canFavourite = false;
                    canBeAddedToPlaylist = false;
                    canBeRemovedFromPlaylist = false;
                    servicePlaylistCanBeDeleted = false;
                    canBeAddedToKloudPlaylist = false;
                    isTidalOrDeezerSong = false;
                    isTidalOrDeezerArtist = false;
                }
                else
                {
                    // The second favourite query is merged with the first: canFavourite stays true
                    // only if both report true, and isFavouriteItem becomes true if either does.
                    var (canChange, canFavouriteChangePlaylist) = GetFavouriteStateFor(metadataToCheck);
                    canFavourite &= canChange;
                    isFavouriteItem |= canFavouriteChangePlaylist;

                    // Datum Specifics
                    canBeRemovedFromPlaylist = playlistActions.CanBeRemovedFromServicePlaylist;
                    servicePlaylistCanBeDeleted = playlistActions.IsServicePlaylistThatCanBeDeleted;

                    // Check Service Specific rules for Track/Artist Radio - Only for Tidal and Deezer
                    if (metadataToCheck is IMediaDatum actionDatum)
                    {
                        // The name says Tidal, but the value is true for both Tidal and Deezer
                        // items.
                        var isTidal = actionDatum.IsFromTidal() || actionDatum.IsFromDeezer();
                        // The Mix tag must exist and hold a non-empty value; the null-conditional
                        // turns a missing tag into "no mix".
                        var hasMix = !string.IsNullOrEmpty(actionDatum[tagManager.Audio.Mix]?.Value);
                        
                        // A Tidal or Deezer track or artist with a mix gets a radio action. The
                        // Deezer branch of CreateNavigateItemRadioAction asserts that the item is
                        // an artist.
                        isTidalOrDeezerSong = isTidal && hasMix && actionDatum.IsTrack();
                        isTidalOrDeezerArtist = isTidal && hasMix && actionDatum.IsArtist();
                    }
                }
            }

            // The first entry is always this endpoint. The cloud playlist id is appended only when
            // the item can go to a cloud playlist, giving at most two entries.
            var servicesToShow = new List<string>(2)
            {
                this.mediaEndpointId
            };
            if (canBeAddedToKloudPlaylist)
            {
                servicesToShow.Add(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId);
            }

            // Build Actions
            var add = canBeAddedToPlaylist ? CreateAddToPlaylistAction(items, presetSource, servicesToShow) : null;
            var remove = canBeRemovedFromPlaylist ? CreateRemoveFromPlaylistAction(items) : null;
            var delete = servicePlaylistCanBeDeleted ? CreateDeletePlaylistAction(metadataToCheck as IMediaDatum) : null;
            var modify = canModifyServicePlaylist ? CreateModifyDetailsAction(metadataToCheck as IMediaDatum) : null;
            var favourite = canFavourite ? CreateFavouriteAction(items, isFavouriteItem) : null;
            var playTrackRadio = isTidalOrDeezerSong ? CreateNavigateTrackRadioAction(metadataToCheck as IMediaDatum) : null;
            var playArtistRadio = isTidalOrDeezerArtist ? CreateNavigateArtistRadioAction(metadataToCheck as IMediaDatum) : null;

            // The array order sets the display order; null entries for abilities that were not
            // granted are dropped by UpdateActionList.
            UpdateActionList(new[] { add, remove, modify, delete, favourite, playTrackRadio, playArtistRadio }, true);
        }

        private void ClearActions()
        {
            UpdateActionList(Enumerable.Empty<IUiAction>(), false);
        }

        /// <summary>
        /// Replaces the whole list. Null entries are skipped, so callers can pass one slot per
        /// possible action.
        /// </summary>
        private void UpdateActionList(IEnumerable<IUiAction> actionsToAdd, bool eventOut = true)
        {
            actions.Clear();

            foreach (var a in actionsToAdd)
            {
                if (a != null)
                    actions.Add(a);
            }

            if (eventOut)
            {
                RaisePropertyChanged(nameof(Actions));
            }
        }

        /// <summary>
        /// Returns (false, false) for null or non-favouritable metadata; otherwise
        /// CanChangeFavourites is true and IsFavourited comes from the favourites manager.
        /// </summary>
        private (bool CanChangeFavourites, bool IsFavourited) GetFavouriteStateFor(IMediaMetadata metadata)
        {
            if (metadata is null || !favouritesManager.CanFavourite(metadata))
                return (false, false);

            return (true, favouritesManager.IsFavourited(metadata));
        }

        private IUiAction CreateNavigateTrackRadioAction(IMediaDatum first)
        {
            return CreateNavigateItemRadioAction(first, textProvider.Text("Track.Radio", "Track radio"));
        }

        private IUiAction CreateNavigateArtistRadioAction(IMediaDatum first)
        {
            return CreateNavigateItemRadioAction(first, textProvider.Text("Artist.Radio", "Artist radio"));
        }

        /// <summary>
        /// Tidal items navigate to a newly built mix datum, while Deezer items play a radio datum
        /// in the selected room and then navigate back. Any other service fails the assert and
        /// returns null, which UpdateActionList then drops.
        /// </summary>
        private IUiAction CreateNavigateItemRadioAction(IMediaDatum first, string actionName)
        {
            bool isArtist = first.IsArtist();
            bool isSong = first.IsTrack();

            // This will be tidal Action - But kept like Artist/Track for now for open scalable purposes.
            if (first.IsFromTidal())
            {
                Do.Assert(isArtist | isSong, "Item must be an artist or a track");

                // The Mix value is read without a null check; UpdateActionsForItems only gets here
                // after confirming it is non-empty.
                MediaDatum track = new BrowseTreeSupport("tidalhifi.com", tagManager).CreateMix(null, first[tagManager.Audio.Mix].Value, null);
                // Audio artwork is preferred, with container artwork as the fallback.
                track.AddContainerArtworkTag(first[tagManager.Audio.Artwork] ?? first[tagManager.Container.Artwork]);
                // The title falls back from audio title to container title to artist name.
                track.AddTitleTag(
                    first[tagManager.Audio.Title]?.Value ??
                    first[tagManager.Container.Title]?.Value ??
                    first[tagManager.Audio.Artist]?.Value);
                // Artists get a description line, while tracks carry their artist name when that
                // tag exists.
                if (isArtist)
                {
                    track.AddDescriptionTag(textProvider.Text("Artist.Radio", "Artist Radio"));
                }
                else if (isSong && first[tagManager.Audio.Artist] != null)
                {
                    track.AddArtistTag(first[tagManager.Audio.Artist].Value, true);
                }
                // navInfo is built once, when the action is created, and the lambda below returns
                // that same object on every run.
                NavigateMetadataInformation navInfo = new NavigateMetadataInformation(null, "tidalhifi.com", null, track, null, ESpecialNavigationType.None);
                // Track radio and artist radio both use the ArtistRadio action type.
                var action = ENavigateActionType.ArtistRadio.ToActionType();
                return new UiAction(actionName, "dot.radiowaves.left.and.right", action,
                    actionFactory.CreateActionThatNavigatesTo(action, () => navInfo, true));
            }
            else if (first.IsFromDeezer())
            {
                Do.Assert(isArtist, "Item must be an artist.");

                // The Deezer datum is built only when the action runs. Its Uri is the item's Mix
                // value, and it is dispatched as a Mix play-now for the selected room.
                Action radioaction = () =>
                {
                    MediaDatum track = new MediaDatum("deezer/artist/radio", tagManager.Audio.Mix);
                    track.Add(tagManager.Audio.Uri, first[tagManager.Audio.Mix].Value);
                    store.Dispatch(new SelectedRoomPlayNow(ETargetSource.Mix, new[] { track }));
                };
                var action = ENavigateActionType.ArtistRadio.ToActionType();
                return new UiAction(actionName, "dot.radiowaves.left.and.right", action, actionFactory.CreateActionThatNavigatesBack(action, radioaction));
            }

            Do.Assert(false, "Invalid service.");
            return null;
        }

        /// <summary>
        /// isFavourited picks the opposite operation. A favourited item gets "Unfavourite", which
        /// dispatches MediaEndpointUnfavourite, and anything else gets "Favourite".
        /// </summary>
        private UiAction CreateFavouriteAction(IEnumerable<IMediaMetadata> items, bool isFavourited)
        {
            Action favouriteAction = null;
            string titleKey = string.Empty;
            string titleBackup = string.Empty;
            string imageKey = string.Empty;
            EFavouriteActionType actionType = EFavouriteActionType.None;

            if (isFavourited)
            {
                titleKey = "Action.Unfavourite";
                titleBackup = "Unfavourite";
                imageKey = "action.favourite.remove";
                actionType = EFavouriteActionType.UnFavourite;

                favouriteAction = () =>
                {
                    store.Dispatch(new MediaEndpointUnfavourite(items));
                };
            }
            else
            {
                titleKey = "Action.Favourite";
                titleBackup = "Favourite";
                imageKey = "action.favourite.add";
                actionType = EFavouriteActionType.Favourite;

                favouriteAction = () =>
                {
                    store.Dispatch(new MediaEndpointFavourite(items));
                };
            }

            // These asserts check that the branch above filled in every part of the action.
            Do.Assert(!string.IsNullOrEmpty(titleKey), "No title key specified");
            Do.Assert(!string.IsNullOrEmpty(titleBackup), "No title backup specified");
            Do.Assert(!string.IsNullOrEmpty(imageKey), "No image key specified");
            Do.Assert(favouriteAction != null, "No action specified");
            Do.Assert(actionType != EFavouriteActionType.None, "Invalid action type.");

            // The store dispatch is handed to the authentication handler, so it runs through
            // RequestAuthenticatedAction rather than directly.
            Action action = actionFactory.CreateAction(actionType.ToActionType(), () => authenticationHandler.RequestAuthenticatedAction(favouriteAction));

            return new UiAction(textProvider.Text(titleKey, titleBackup), imageKey, actionType.ToActionType(), action);
        }

        /// <summary>
        /// Everything in the delegate happens when the action is invoked: a snapshot of the items
        /// is registered and the add-to-playlist screen is opened.
        /// </summary>
        private IUiAction CreateAddToPlaylistAction(IEnumerable<IMediaMetadata> items, string presetSource, IReadOnlyList<string> servicesToShow)
        {
            Action<string, IMultiNavigation> navigationDelegate = (sourceHandler, nav) =>
            {
                bool isPresetSource = !string.IsNullOrEmpty(presetSource);

                // Cast requires every item to be a preset when a preset source is given, and a
                // datum otherwise.
                IActionsSnapshot snap = isPresetSource ? (IActionsSnapshot)PresetActionsSnapshot.FromPresets(items.Cast<IMediaPreset>()) : DatumActionsSnapshot.FromDatums(items.Cast<IMediaDatum>());
                // The snapshot is stored under the same key that the route passes as ss, so the
                // opened screen can find the selected items.
                actionsSnapshotManager.Register("Action.Playlist.Add", snap);

                // For example, ids "a" and "b" give "a,b", while a single id is used as it is.
                string servicesToShowString = servicesToShow.Count == 1 ? servicesToShow[0] : string.Join(",", servicesToShow);

                var sb = new StringBuilder();
                sb.Append("addToPlaylist");
                sb.Append('?');
                sb.Append("ss=Action.Playlist.Add");
                sb.Append('&');

                // For example, for a datum selection on endpoint "x" with only that endpoint
                // listed, the route is
                // "addToPlaylist?ss=Action.Playlist.Add&mepId=x&serviceList=x". For a preset,
                // presetSrc takes the place of mepId.
                if (isPresetSource)
                {
                    sb.Append($"presetSrc={presetSource}");
                }
                else
                {
                    sb.Append($"mepId={mediaEndpointId}");
                }
                sb.Append('&');

                sb.Append($"serviceList={servicesToShowString}");
                
                // Open Multi Nav
                nav.NavigateInto(sourceHandler, sb.ToString());
            };

            var actionName = EPlaylistActionType.AddTo.ToActionType();
            Action action = actionFactory.CreateActionWithCustomNavigation(actionName, navigationDelegate);

            return new UiAction(textProvider.Text("Action.Playlist.Add", "Add to playlist"), "action.playlist.add", actionName, action);
        }

        private IUiAction CreateRemoveFromPlaylistAction(IEnumerable<IMediaMetadata> items)
        {
            // parentItem is the playlist the tracks are removed from, and RemoveAction is given it
            // as the container.
            Do.Assert(parentItem != null, "No parent item so wont know how to remove from it.");

            Action deleteAction = () =>
            {
                // Success and failure messages are localised when the action runs and travel with
                // the dispatched message.
                store.Dispatch(new RemoveAction(mediaEndpointId, parentItem, items,
                    textProvider.Text("Action.Playlist.DeleteTrack.Success", "Track(s) deleted"),
                    textProvider.Text("Action.Playlist.DeleteTrack.Failure", "Failed to delete track(s) from playlist")));
            };

            // After dispatching, the action navigates back, away from the current screen.
            var action = actionFactory.CreateActionThatNavigatesBack(EPlaylistActionType.RemoveFrom.ToActionType(), deleteAction);
            return new UiAction(textProvider.Text("Action.Playlist.RemoveFrom", "Remove from playlist"), "action.playlist.delete",
                EPlaylistActionType.RemoveFrom.ToActionType(), action);
        }

        private IUiAction CreateDeletePlaylistAction(IMediaDatum item)
        {
            Action deleteAction = () =>
            {
                // item is the first selected datum, which UpdateActionsForItems checked as a
                // deletable service playlist.
                store.Dispatch(new DeleteAction(mediaEndpointId, item,
                    textProvider.Text("Action.Playlist.Delete.Success", "Playlist deleted"),
                    textProvider.Text("Action.Playlist.Delete.Failure", "Failed to delete playlist")));
            };

            var action = actionFactory.CreateActionThatNavigatesBack(EPlaylistActionType.Delete.ToActionType(), deleteAction);
            return new UiAction(textProvider.Text("Action.Playlist.Delete", "Delete playlist"), "action.playlist.delete",
                EPlaylistActionType.Delete.ToActionType(), action);
        }

        /// <summary>
        /// Opens a screen to edit the playlist's name and description, prefilled from the datum's
        /// current tags.
        /// </summary>
        private IUiAction CreateModifyDetailsAction(IMediaDatum item)
        {
            Action<string, IMultiNavigation> navigationDelegate = (sourceHandler, nav) =>
            {
                // Tag values are read when the action runs. Missing tags become empty strings,
                // which are then escaped.
                string playlistID = item[tagManager.Browse.Id]?.Value;
                string playlistTitle = item[tagManager.Playlist.Title]?.Value;
                string playlistDescription = item[tagManager.Audio.Description]?.Value;

                var sb = new StringBuilder(256);
                sb.Append("modifyPlaylistDetails");
                sb.Append('?');
                sb.Append($"mepId={mediaEndpointId}");
                sb.Append('&');
                // Escaping keeps separators out of the query; for example, a title "Road Trip"
                // becomes "currentName=Road%20Trip".
                sb.Append($"playlistID={Uri.EscapeDataString(playlistID ?? string.Empty)}");
                sb.Append('&');
                sb.Append($"currentName={Uri.EscapeDataString(playlistTitle ?? string.Empty)}");
                sb.Append('&');
                sb.Append($"currentDescription={Uri.EscapeDataString(playlistDescription ?? string.Empty)}");
                
                // Open Multi Nav
                nav.NavigateInto(sourceHandler, sb.ToString());
            };

            var actionName = EPlaylistActionType.ModifyDetails.ToActionType();
            Action action = actionFactory.CreateActionWithCustomNavigation(actionName, navigationDelegate);

            return new UiAction(textProvider.Text("Action.Playlist.ModifyDetails", "Modify playlist details"), "action.modify.details", actionName, action);
        }

        /// <summary>
        /// An empty title, from an unknown id or from a lookup that threw, marks the endpoint as no
        /// streaming service.
        /// </summary>
        private bool IsStreamingService()
        {
            return !String.IsNullOrEmpty(Title);
        }

        /// <summary>
        /// Any exception from the name lookup is swallowed, and the empty string it produces
        /// disables every action for this section.
        /// </summary>
        private static string GetTitle(string mediaEndpointId)
        {
            try
            {
                string title = StreamingServiceHelpers.GetServiceNameFromId(mediaEndpointId);
                return title;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Follows the standard dispose pattern: Dispose(bool) holds the releasing work, and the
        /// finalizer call is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing here; subclasses can override it to free their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
