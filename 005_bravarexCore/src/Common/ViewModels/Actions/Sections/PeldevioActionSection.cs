/*
 * Builds the playlist and pin actions offered for a selection of media items or for a single
 * preset, and keeps them in a list the view binds to. Each UpdateActionsFor call first empties the
 * list without notifying. It then asks PlaylistActionFetcher what the first item allows and
 * narrows that for multi-item selections. Finally it creates at most one add, remove, delete and
 * pin action and raises a single change event. The current room is tracked from the store's House
 * state so pin checks use the room selected now, and Dispose ends that subscription. The endpoint
 * id can be replaced later and is read by most actions when they run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using StreamingService;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Navigation;
using bravarex.Core.Pins;

using Action = System.Action;
using MvvmCross;
using System.Reactive.Linq;
using bravarex.Core.Support.Extensions;
using CyreTro.Os;

namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    internal class PeldevioActionSection : MvxViewModel, IActionsSectionViewModel, IOwnedActionsSectionViewModel
    {
        private readonly IStore<AppState> store;
        private readonly IMediaDatum parentItem;
        /// <summary>
        /// Rebuilt in place by UpdateActionList and exposed directly as Actions; holds at most four
        /// actions, in the fixed order add, remove, delete, pin.
        /// </summary>
        private readonly List<IUiAction> actions;
        private readonly IPinsManager pinsManager;
        private readonly UiActionFactory actionFactory;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IMediaEndpointPlaylistManager playlistManager;
        private readonly IActionsSnapshotManager actionsSnapshotManager;

        /// <summary>
        /// Nullable so Dispose can release it and clear it; a second Dispose then finds null and
        /// does nothing.
        /// </summary>
        private IDisposable? currentRoomSubscription;
        /// <summary>
        /// Seeded from the store in the constructor and overwritten by the subscription; both
        /// GetPinTypeFor overloads pass it to CanPin, so pin availability follows the room selected
        /// when the actions are built.
        /// </summary>
        private string currentRoomId;
        /// <summary>
        /// Not readonly because UpdateMediaEndpointId replaces it; the lambdas built by the Create
        /// methods read the field when they run, not when they are created.
        /// </summary>
        private string mediaEndpointId;

        public PeldevioActionSection(string mediaEndpointId, IMediaDatum parentItem, IStore<AppState> store, UiActionFactory actionFactory, IPinsManager pinsManager, ILocalisedTextProvider textProvider, IMediaEndpointPlaylistManager playlistManager, IActionsSnapshotManager actionsSnapshotManager)
        {
            this.mediaEndpointId = mediaEndpointId;
            this.store = store;
            this.parentItem = parentItem;
            this.textProvider = textProvider;
            this.actionFactory = actionFactory;
            this.pinsManager = pinsManager;
            this.playlistManager = playlistManager;
            this.actionsSnapshotManager = actionsSnapshotManager;
            this.actions = new List<IUiAction>(4);
            // Read before subscribing so currentRoomId holds a value before any notification
            // arrives.
            this.currentRoomId = this.store.GetState().House.CurrentRoom;

            // DistinctUntilChanged lets a state through only when the wrapped CurrentRoom value
            // differs from the previous one, so other state updates never reach the handler.
            this.currentRoomSubscription = this.store.DistinctUntilChanged(state => new Utility.ReferenceWrapper<string>(state.House.CurrentRoom)).Subscribe((state) =>
            {
                try
                {
                    this.currentRoomId = state.House.CurrentRoom;
                }
                catch (Exception e)
                {
                    /* Do not let exceptions escape into unknown space since the app would be
                     in a state unknown */
                    Mvx.IoCProvider.Resolve<ILog>()
                        .With("PeldevioActionSection", "Store Subscription for room subscription")
                        .Write("Store subscription failed", e);
                }
            });
        }

        //****************************************************************
        // IActionsSectionViewModel
        //****************************************************************
        public string Title => "Peldevio";
        /// <summary>
        /// Returns the live list rather than a copy, so callers see it change on each update; the
        /// property-changed event tells them when.
        /// </summary>
        public IReadOnlyList<IUiAction> Actions => this.actions;

        /// <summary>
        /// Datums take the shared path with no preset source, so forPreset is false there.
        /// </summary>
        public void UpdateActionsFor(IEnumerable<IMediaDatum> datums)
        {
            UpdateActionsForItems(datums);
        }

        /// <summary>
        /// Wraps the single preset in a one-element array so it can share the item path; the
        /// non-empty source string is what marks this as the preset case.
        /// </summary>
        public void UpdateActionsFor(string source, IMediaPreset preset)
        {
            var presetAsMetadata = new IMediaMetadata[] { preset };
            UpdateActionsForItems(presetAsMetadata, source);
        }

        // Should just take IEnumerable<IMediaDatum> or IEnumerable<IMediaPreset> but thanks to presets
        // sitting together with IMediaDatums not being related to IMediaDatum in any way, generic constraints
        // make this abstraction collapse. Better to have 1 abstraction and 2 pieces of the same logic than
        // 2 abstractions...
        private void UpdateActionsForItems(IEnumerable<IMediaMetadata> items, string presetSource = null)
        {
            // Empties the list silently so that only the final UpdateActionList call raises a
            // change event, whatever the outcome.
            ClearActionList();

            // A null or empty source means datums; a value such as "preset.Radio" means one
            // preset.
            var forPreset = !string.IsNullOrEmpty(presetSource);

            // All flags start off; if items is empty none of them change, and the list ends empty
            // but still raises one change event.
            var canAddToServicePlaylist = false;
            var canAddToKloudPlaylist = false;
            var canRemoveFromKloudPlaylist = false;
            var canDeleteKloudPlaylist = false;
            var pinType = EPinActionType.None;

            // First() is only called after Any(), so an empty sequence gives null instead of
            // throwing.
            var firstItem = items.Any() ? items.First() : null;

            // Parent item may be null in which case we can't perform certain actions
            var playlistableItem = items.Count() > 1 ? this.parentItem : firstItem;
            // The pin target is parentItem when several items are selected and the first item
            // otherwise. For example, with three selected items pinType comes from the parent,
            // which may be null and then gives no pin; with one item it comes from that item.
            if (firstItem != null)
            {
                // Playlist permissions come from the first item only, even when several are
                // selected; the multi-item branch below then clears all of them.
                var actionsForItem = PlaylistActionFetcher.GetPlaylistActionsFor(firstItem, this.playlistManager, this.mediaEndpointId);
                canAddToKloudPlaylist = actionsForItem.CanBeAddedToKloudPlaylist;
                canRemoveFromKloudPlaylist = actionsForItem.CanBeRemovedFromKloudPlaylist;
                canDeleteKloudPlaylist = actionsForItem.IsKloudPlaylistThatCanBeDeleted;
                canAddToServicePlaylist = actionsForItem.CanBeAddedToServicePlaylist;
                // This pin type applies to whole situation
                pinType = forPreset ? this.GetPinTypeFor(presetSource, playlistableItem as IMediaPreset) : this.GetPinTypeFor(playlistableItem as IMediaDatum);

                // If more tha 1 item we need to restrict the actions to only the minimum
                // but we need to obey the datums to only display pin for containers supported.
                if (items.Count() > 1)
                {
                    // With several items every playlist action is turned off, so the pin action,
                    // when the parent can be pinned, is the only one left.
                    canRemoveFromKloudPlaylist = false;
                    canDeleteKloudPlaylist = false;

                    canAddToKloudPlaylist = false;
                    canAddToServicePlaylist = false;
                }
                // But if only 1 item, still only display actions if container supports them.
                else
                {
                    // Asks the fetcher again with the same arguments and clears the two add flags
                    // if they are refused; remove and delete keep the values from the first call.
                    var allowedActions = PlaylistActionFetcher.GetPlaylistActionsFor(firstItem, this.playlistManager, this.mediaEndpointId);
                    if (!allowedActions.CanBeAddedToKloudPlaylist)
                    {
                        canAddToKloudPlaylist = false;
                    }
                    if (!allowedActions.CanBeAddedToServicePlaylist)
                    {
                        canAddToServicePlaylist = false;
                    }
                }
            }

            var shouldDisplayAddToKloudPlaylistAction = canAddToKloudPlaylist;
            // We hard code a list of services we allow playlists for, we should probably change
            // this design to check for the playlist capabilities on the service again...
            var shouldDisplayAddToServicePlaylistAction = canAddToServicePlaylist && this.mediaEndpointId != global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;

            // Only display Peldevio services if its supported for source item (and mep in case of Peldevio).
            var servicesToShow = new List<string>(2);
            // Peldevio is always offered as a target. The current endpoint is added as a second
            // target only when service playlists are allowed and it is not Peldevio, e.g.
            // "api.peldevio.co.uk,<mepId>".
            servicesToShow.Add(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId);            
            // The cloud playlist id is already in the list and
            // shouldDisplayAddToServicePlaylistAction excludes it, so the list never holds it
            // twice. For an endpoint "X" with service playlists allowed, the list is the cloud id
            // followed by "X".
            if (shouldDisplayAddToServicePlaylistAction)
            {
                servicesToShow.Add(this.mediaEndpointId);
            }

            // Each action is null when not allowed, and UpdateActionList skips nulls, so the list
            // holds only what applies to this selection.
            var addToPlaylistAction = shouldDisplayAddToKloudPlaylistAction ? this.CreateAddToPlaylistAction(items, presetSource, servicesToShow) : null;
            var removeFromPlaylistAction = canRemoveFromKloudPlaylist ? this.CreateRemoveFromPlaylistAction(items) : null;
            // Delete targets the first item; with several items canDeleteKloudPlaylist is already
            // false, so only a single selection reaches the call.
            var deletePlaylistAction = canDeleteKloudPlaylist ? this.CreateDeletePlaylistAction(firstItem as IMediaDatum) : null;
            // A pin action needs a type other than None, which GetPinTypeFor only returns for a
            // non-null target. The datum is wrapped in a one-item list to meet CreatePinAction's
            // single-item check.
            var pinAction = pinType != EPinActionType.None ?
                forPreset ? this.CreatePinAction(pinType, presetSource, playlistableItem as IMediaPreset) :
                    this.CreatePinAction(pinType, new List<IMediaDatum> { playlistableItem as IMediaDatum}) : null;

            // Stores the new set and raises the one change event for this update.
            this.UpdateActionList(addToPlaylistAction, removeFromPlaylistAction, deletePlaylistAction, pinAction);
        }

        /// <summary>
        /// Actions that run later pick up the new id, but the current list is not rebuilt, so the
        /// service target list keeps the value computed at the last update.
        /// </summary>
        public void UpdateMediaEndpointId(string newEndpointId)
        {
            this.mediaEndpointId = newEndpointId;
        }

        //****************************************************************
        // Utils
        //****************************************************************
        private EPinActionType GetPinTypeFor(IMediaDatum datum)
        {
            // A multi-item selection with no parent reaches here as null and gets no pin.
            if (datum == null)
            {
                return EPinActionType.None;
            }

            // Pinning is checked against the room tracked from the store, so the same item can be
            // pinnable in one room and not in another.
            if (!this.pinsManager.CanPin(this.currentRoomId, datum))
            {
                return EPinActionType.None;
            }

            // The kind checks run in this order and the first match wins; a datum that matches
            // none of them is pinned as a generic container.
            if (datum.IsTrack())
            {
                return EPinActionType.Track;
            }
            if (datum.IsAlbum())
            {
                return EPinActionType.Album;
            }
            if (datum.IsPlaylist())
            {
                return EPinActionType.Playlist;
            }
            if (datum.IsArtist())
            {
                return EPinActionType.Artist;
            }
            if (datum.IsRadioShow())
            {
                return EPinActionType.Show;
            }
            if (datum.IsRadioStation())
            {
                return EPinActionType.Radio;
            }
            if (datum.IsEpisode())
            {
                return EPinActionType.Podcast;
            }
            return EPinActionType.Container;
        }

        /// <summary>
        /// A preset's pin type depends only on the source string, not on the preset's contents;
        /// unknown sources give None even when CanPin allows the preset.
        /// </summary>
        private EPinActionType GetPinTypeFor(string source, IMediaPreset preset)
        {
            if (string.IsNullOrEmpty(source) || preset == null)
            {
                return EPinActionType.None;
            }

            // Same room-based check as for datums.
            if (!this.pinsManager.CanPin(this.currentRoomId, preset))
            {
                return EPinActionType.None;
            }

            switch (source)
            {
                // House presets are single purpose so we pin Input for those
                case "preset.House":
                    return EPinActionType.Input;
                case "preset.Radio":
                    return EPinActionType.Radio;
                // Queue and now-playing presets both pin as a track.
                case "preset.Queue":
                case "preset.NowPlaying":
                    return EPinActionType.Track;
            }
            return EPinActionType.None;
        }

        /// <summary>
        /// Passes eventOut as false so clearing does not notify; the UpdateActionList call that
        /// follows raises the only event.
        /// </summary>
        private void ClearActionList()
        {
            this.UpdateActionList(null, null, null, null, false);
        }

        /// <summary>
        /// Nulls are skipped, so the order of the parameters fixes the order of the actions in the
        /// list.
        /// </summary>
        private void UpdateActionList(IUiAction? addToPlaylistAction, IUiAction? removeFromPlaylistAction, IUiAction? deletePlaylistAction, IUiAction? pinAction, bool eventOut = true)
        {
            this.actions.Clear();

            if (addToPlaylistAction != null)
            {
                this.actions.Add(addToPlaylistAction);
            }

            if (removeFromPlaylistAction != null)
            {
                this.actions.Add(removeFromPlaylistAction);
            }

            if (deletePlaylistAction != null)
            {
                this.actions.Add(deletePlaylistAction);
            }

            if (pinAction != null)
            {
                this.actions.Add(pinAction);
            }

            // Only in some scenarios do we want to clear so that there is just one change event
            // This is to prevent flickering every time the actions are updated.
            if (eventOut) this.RaisePropertyChanged(() => this.Actions);
        }

        //****************************************************************
        // Generate Actions
        //****************************************************************
        private IUiAction CreateAddToPlaylistAction(IEnumerable<IMediaMetadata> items, string presetSource, IReadOnlyList<string> servicesToShow)
        {
            // The query is built when the action runs, not when it is created, so it uses the
            // endpoint id at that moment and registers a fresh snapshot each time.
            Action<string, IMultiNavigation> navigate = (sourceHandler, nav) =>
            {
                var forPreset = !string.IsNullOrEmpty(presetSource);
                // Casts the items back to the type that produced them: datums when there is no
                // preset source, presets otherwise. A mismatch would throw when Cast is
                // enumerated.
                IActionsSnapshot snapshot = !forPreset ? DatumActionsSnapshot.FromDatums(items.Cast<IMediaDatum>()) : PresetActionsSnapshot.FromPresets(items.Cast<IMediaPreset>());
                // Registers the snapshot under the same key that the query's ss parameter carries,
                // tying the navigation to this selection.
                this.actionsSnapshotManager.Register("Action.Playlist.Add", snapshot);

                // For example, with one service this gives global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId, and with two it
                // gives "api.peldevio.co.uk,<mepId>". Values are not URL-escaped.
                var servicesToShowString = servicesToShow.Count == 1 ? servicesToShow[0] : string.Join(",", servicesToShow);

                // Produces "addToPlaylist?ss=Action.Playlist.Add&mepId=X&serviceList=Y" for
                // datums; for presets presetSrc replaces mepId, for example
                // "presetSrc=preset.Radio".
                var addToPlaylistInformation = new StringBuilder();
                addToPlaylistInformation.Append("addToPlaylist");
                addToPlaylistInformation.Append('?');
                addToPlaylistInformation.Append("ss=Action.Playlist.Add");
                addToPlaylistInformation.Append('&');
                if (forPreset)
                {
                    addToPlaylistInformation.Append($"presetSrc={presetSource}");
                }
                else
                {
                    addToPlaylistInformation.Append($"mepId={this.mediaEndpointId}");
                }
                addToPlaylistInformation.Append('&');
                addToPlaylistInformation.Append($"serviceList={servicesToShowString}");

                // Hands the finished query to the navigation object supplied when the action
                // fires, along with the handler name it was given.
                nav.NavigateInto(sourceHandler, addToPlaylistInformation.ToString());
            };

            var actionType = EPlaylistActionType.AddTo.ToActionType();
            var navAction = this.actionFactory.CreateActionWithCustomNavigation(actionType, navigate);
            // The label is localised with an English fallback, while the identifier string is
            // fixed.
            return new UiAction(this.textProvider.Text("Action.Playlist.Add", "Add to playlist"), "action.playlist.add", actionType, navAction);
        }

        private IUiAction CreateRemoveFromPlaylistAction(IEnumerable<IMediaMetadata> items)
        {
            // Removal uses parentItem as the container the items are removed from, so it is
            // asserted to be present when the action is built.
            Do.Assert(this.parentItem != null, "No parent item so wont know how to remove from it.");

            Action theRemoveAction = () => {
                // Dispatches one store action carrying the endpoint, the parent and all items,
                // plus success and failure messages that are looked up when the action runs.
                this.store.Dispatch(new RemoveAction(this.mediaEndpointId, this.parentItem, items, this.textProvider.Text("Action.Playlist.DeleteTrack.Success", "Track(s) deleted"), this.textProvider.Text("Action.Playlist.DeleteTrack.Failure", "Failed to delete track(s) from playlist")));
            };

            var actionType = EPlaylistActionType.RemoveFrom.ToActionType();
            // The dispatch runs inside an action built to navigate back, which the delete action
            // also uses.
            var navAction = this.actionFactory.CreateActionThatNavigatesBack(actionType, theRemoveAction);
            return new UiAction(this.textProvider.Text("Action.Playlist.DeleteTrack", "Delete track"), "action.playlist.delete", actionType, navAction);
        }

        private IUiAction CreateDeletePlaylistAction(IMediaDatum item)
        {
            Action theRemoveAction = () =>
            {
                // Deletes only the item passed in, which is the first selected item; its outcome
                // messages are localised when the action runs.
                this.store.Dispatch(new DeleteAction(this.mediaEndpointId, item, this.textProvider.Text("Action.Playlist.Delete.Success", "Playlist deleted"), this.textProvider.Text("Action.Playlist.Delete.Failure", "Failed to delete playlist")));
            };
            var actionType = EPlaylistActionType.Delete.ToActionType();
            var navAction = this.actionFactory.CreateActionThatNavigatesBack(actionType, theRemoveAction);
            return new UiAction(this.textProvider.Text("Action.Playlist.Delete", "Delete playlist"), "action.playlist.delete", actionType, navAction);
        }

        private IUiAction CreatePinAction(EPinActionType pinType, IEnumerable<IMediaDatum> datums)
        {
            // Single() throws for zero or several datums as well, so a multi-item call fails even
            // without the assertion.
            Do.Assert(datums.Count() == 1, "Can only pin a single item");
            var itemToPin = datums.Single();
            // itemToPin is captured now, while mediaEndpointId is read only when the navigation
            // information is requested.
            return this.CreatePinAction(pinType, () => NavigateMetadataInformation.ShowPinSelection(this.mediaEndpointId, itemToPin));
        }

        private IUiAction CreatePinAction(EPinActionType pinType, string source, IMediaPreset preset)
        {
            // Preset pins pass the source string in place of an endpoint id.
            return this.CreatePinAction(pinType, () => NavigateMetadataInformation.ShowPinSelection(preset, source));
        }

        private IUiAction CreatePinAction(EPinActionType pinType, Func<NavigateMetadataInformation> theNavigationInformation)
        {
            // Callers only reach this method with a type other than None, because GetPinActionText
            // throws for None.
            var actionType = pinType.ToActionType();

            // closeActions is false, so the actions view stays open under the pin selection screen.
            Action theNavAction = this.actionFactory.CreateActionThatNavigatesTo(actionType, theNavigationInformation, closeActions: false);

            return new UiAction(this.GetPinActionText(pinType), "action.pin", actionType, theNavAction);
        }

        private string GetPinActionText(EPinActionType action)
        {
            // Every type the two GetPinTypeFor overloads return has a case here; None and any
            // other value fall through to the exception.
            switch (action)
            {
                case EPinActionType.Album:
                    return this.textProvider.Text("Action.Pin.Album", "Pin album");
                case EPinActionType.Playlist:
                    return this.textProvider.Text("Action.Pin.Playlist", "Pin playlist");
                case EPinActionType.Podcast:
                    return this.textProvider.Text("Action.Pin.Podcast", "Pin podcast");
                case EPinActionType.Radio:
                    return this.textProvider.Text("Action.Pin.Radio", "Pin radio station");
                case EPinActionType.Show:
                    return this.textProvider.Text("Action.Pin.Show", "Pin show");
                case EPinActionType.Track:
                    return this.textProvider.Text("Action.Pin.Track", "Pin track");
                case EPinActionType.Input:
                    return this.textProvider.Text("Action.Pin.Input", "Pin input");
                case EPinActionType.Artist:
                    return this.textProvider.Text("Action.Pin.Artist", "Pin artist");
                case EPinActionType.Container:
                    return this.textProvider.Text("Action.Pin.Container", "Pin container");
            }
            throw new InvalidOperationException("Unknown PinActionType given");
        }

        //****************************************************************
        // Dispose
        //****************************************************************
        public void Dispose()
        {
            // Dispose(true) does nothing in this class, so ending the room subscription is the
            // only release; clearing the field makes a repeated Dispose harmless.
            this.Dispose(true);
            this.currentRoomSubscription?.Dispose();
            this.currentRoomSubscription = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An override can add its own cleanup; here there is nothing to release beyond the
        /// subscription handled in Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Ignore disposing as this is just shared state.
        }
    }
}
