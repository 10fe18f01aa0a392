/*
 * Folds Redux actions into an immutable SelectedRoomState for one room: its id, name, standby
 * flag, per-listener volume entries, source lists, now-playing text and artwork, transport
 * capabilities, room volume and grouping. Reduce dispatches on the action's runtime type to one
 * private handler. Each handler builds a fresh state that copies every part it does not change
 * from the incoming state, so the old state object is never mutated. Handlers that touch a nested
 * part rebuild that part too, and the listener handlers first copy the listener dictionary through
 * CreateNewListenersState before editing it. Metadata handlers turn raw media metadata into
 * display strings through value converters that share one TagManager held by the reducer.
 */
using System.Collections.Generic;
using System.Linq;

using bravarex.Core.SelectedRoom.Models;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters;
using bravarex.Core.ValueConverters.MediaMetadata;
using Newtonsoft.Json.Linq;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.SelectedRoom.Store
{
    /// <summary>
    /// Holds no state apart from its tag manager, so one instance can reduce any number of
    /// successive states; each result depends only on the incoming state and the action.
    /// </summary>
    internal class SelectedRoomReducer
    {
        /// <summary>
        /// Returns the next state for one action. The type-pattern switch tests the cases from top
        /// to bottom and runs the first one whose type matches, so if one action type derived from
        /// another, the earlier case would win. Actions not listed fall through to the default
        /// branch.
        /// </summary>
        public SelectedRoomState Reduce(SelectedRoomState state, IAction action)
        {
            switch (action)
            {
                // A full external state replaces this slice outright: the incoming state is
                // ignored and the override's SelectedRoom is returned as it is, with no merge.
                case ExternalStateOverride act:
                    return act.State.SelectedRoom;
                // Resets the slice only when the cleared room is the one currently selected; see
                // RoomClearIfSelected.
                case RoomClearIfSelected act:
                    return RoomClearIfSelected(state, act);
                case SelectedRoomId act:
                    return SelectedRoomId(state, act);
                case SelectedRoomName act:
                    return SelectedRoomName(state, act);
                case SelectedRoomListeners act:
                    return SelectedRoomListeners(state, act);
                case SelectedRoomStandby act:
                    return SelectedRoomStandby(state, act);
                case SelectedRoomHasSourceControl act:
                    return SelectedRoomHasSourceControl(state, act);
                case SelectedRoomTransportState act:
                    return SelectedRoomTransportState(state, act);
                case SelectedRoomInfo act:
                    return SelectedRoomInfo(state, act);
                case SelectedRoomTime act:
                    return SelectedRoomTime(state, act);
                case SelectedRoomAddConfigured act:
                    return SelectedRoomAddConfigured(state, act);
                case SelectedRoomClearConfigured act:
                    return SelectedRoomClearConfigured(state, act);
                case SelectedRoomAddUnconfigured act:
                    return SelectedRoomAddUnconfigured(state, act);
                case SelectedRoomClearUnconfigured act:
                    return SelectedRoomClearUnconfigured(state, act);
                case SelectedRoomSetInvisibleExternalSourceCount act:
                    return SetInvisibleExternalSourceCount(state, act);
                case SelectedRoomHasMasterVolume act:
                    return SelectedRoomHasMasterVolume(state, act);
                case SelectedRoomMasterMute act:
                    return SelectedRoomMasterMute(state, act);
                case SelectedRoomMasterVolume act:
                    return SelectedRoomMasterVolume(state, act);
                case SelectedRoomHasVolume act:
                    return SelectedRoomHasVolume(state, act);
                case SelectedRoomMute act:
                    return SelectedRoomMute(state, act);
                case SelectedRoomVolume act:
                    return SelectedRoomVolume(state, act);
                case SelectedRoomVolumeLimit act:
                    return SelectedRoomVolumeLimit(state, act);
                case SelectedRoomCanPause act:
                    return SelectedRoomCanPause(state, act);
                case SelectedRoomCanStop act:
                    return SelectedRoomCanStop(state, act);
                case SelectedRoomCanNext act:
                    return SelectedRoomCanNext(state, act);
                case SelectedRoomCanPrev act:
                    return SelectedRoomCanPrev(state, act);
                case SelectedRoomCanSeek act:
                    return SelectedRoomCanSeek(state, act);
                case SelectedRoomHasPlayMode act:
                    return SelectedRoomHasPlayMode(state, act);
                case SelectedRoomRepeat act:
                    return SelectedRoomRepeat(state, act);
                case SelectedRoomShuffle act:
                    return SelectedRoomShuffle(state, act);
                // Moves the selection flag across the configured and unconfigured lists and
                // records the new selected id; see SourceSelected.
                case SourceSelected act:
                    return SourceSelected(state, act);
                case SelectedRoomAddToGroup act:
                    return SelectedRoomAddToGroup(state, act);
                case SelectedRoomRemoveFromGroup act:
                    return SelectedRoomRemoveFromGroup(state, act);
                case SelectedRoomListenerHasVolume act:
                    return SelectedRoomListenerHasVolume(state, act);
                case SelectedRoomListenerMute act:
                    return SelectedRoomListenerMute(state, act);
                case SelectedRoomListenerVolume act:
                    return SelectedRoomListenerVolume(state, act);
                case SelectedRoomListenerVolumeLimit act:
                    return SelectedRoomListenerVolumeLimit(state, act);
                case SelectedRoomSetHasNextPlayingMetadata act:
                    return SelectedRoomSetHasNextPlayingMetadata(state, act);
                case SelectedRoomSetNextPlayingMetadata act:
                    return SelectedRoomSetNextPlayingMetadata(state, act);
                // Room-level grouping, written into both the room volume state and the top-level
                // grouping state.
                case SelectedRoomSetGroupingState act:
                    return SelectedRoomSetGroupingState(state, act);
                // Per-listener grouping, stored in that listener's own volume entry.
                case SelectedRoomListenerGroupingInfo act:
                    return SelectedRoomListenerGroupingInfo(state, act);
                case SelectedRoomListenerStandby act:
                    return SelectedRoomListenerStandby(state, act);
                // Returning the incoming object rather than a rebuilt copy leaves the slice
                // untouched, reference included, for every action this reducer does not handle.
                default:
                    return state;
            }
        }

        /// <summary>
        /// Created once per reducer instance and shared by every converter call in SelectedRoomInfo
        /// and SelectedRoomSetNextPlayingMetadata; it also supplies the key used to look up the
        /// audio URI tag.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// Resets the selected room to a default SelectedRoomState only when the action names it;
        /// for any other id the existing state comes back unchanged. Example: with room r1
        /// selected, an action for r2 leaves everything in place, while one for r1 drops the name,
        /// listeners, sources and playback info together.
        /// </summary>
        private SelectedRoomState RoomClearIfSelected(SelectedRoomState state, RoomClearIfSelected action)
        {
            if (state.Id != action.Id)
            {
                return state;
            }

            return new SelectedRoomState();
        }

        /// <summary>
        /// Changes only the room id. Listeners, sources and playback details are passed through as
        /// they were, so after this action alone they still describe whatever the state held
        /// before.
        /// </summary>
        private SelectedRoomState SelectedRoomId(SelectedRoomState state, SelectedRoomId action)
            => new SelectedRoomState(
                action.RoomId,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Replaces only the room name and passes every other part through unchanged.
        /// </summary>
        private SelectedRoomState SelectedRoomName(SelectedRoomState state, SelectedRoomName action)
            => new SelectedRoomState(
                state.Id,
                action.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Rebuilds the listener map from the ids in the action and gives each id a fresh default
        /// SelectedRoomVolumeState. Any per-listener volume, mute, limit, grouping or standby
        /// values held before are dropped, even for ids that were already present. An empty list
        /// yields an empty map, and an id listed twice makes ToDictionary throw ArgumentException.
        /// </summary>
        private SelectedRoomState SelectedRoomListeners(SelectedRoomState state, SelectedRoomListeners action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                action.Listeners.Select(listenerId => new KeyValuePair<string, SelectedRoomVolumeState>(listenerId, new SelectedRoomVolumeState())).ToDictionary(v => v.Key, v => v.Value),
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets the room's own standby flag. The copy of standby stored inside VolumeState is not
        /// rebuilt here; it picks up the new value the next time a room volume handler runs,
        /// because those handlers pass state.Standby.
        /// </summary>
        private SelectedRoomState SelectedRoomStandby(SelectedRoomState state, SelectedRoomStandby action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                action.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Updates only whether source control is available; the selected id, both source lists and
        /// the invisible external count are carried over unchanged.
        /// </summary>
        private SelectedRoomState SelectedRoomHasSourceControl(SelectedRoomState state, SelectedRoomHasSourceControl action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                new SelectedRoomSourceState(
                    action.HasSourceControl,
                    state.SourceState.SelectedSourceId,
                    state.SourceState.Configured,
                    state.SourceState.Unconfigured,
                    state.SourceState.NumberOfInvisibleExternalSources),
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Stores the new transport state from the action and keeps every capability flag along
        /// with the repeat and shuffle settings.
        /// </summary>
        private SelectedRoomState SelectedRoomTransportState(SelectedRoomState state, SelectedRoomTransportState action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    action.State,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Builds the now-playing view from the action's metadata, metatext and info details, and
        /// the result depends on Metadata. When Metadata is null, the whole playing state is reset
        /// to a default, which also drops duration, position and the next-track fields. When it is
        /// present but disabled, title, artwork, hint and audio become null and subtitle2 is empty,
        /// while timing and next-track fields are kept. When it is enabled, these fields come from
        /// the converters.
        /// </summary>
        private SelectedRoomState SelectedRoomInfo(SelectedRoomState state, SelectedRoomInfo action)
        {
            // Title, artwork, hint and audio default to null, while both subtitles default to
            // empty strings; these are the values stored whenever metadata is disabled.
            string infoTitle = null;
            string artworkUri = null;
            string infoSubtitle = string.Empty;
            string infoSubtitle2 = string.Empty;
            string hintImageUrl = null;
            string audioUri = null;

            // Default used when action.Metadata is null; it replaces the whole playing state, not
            // only the fields computed in this method.
            SelectedRoomPlayingState playingState = new SelectedRoomPlayingState();
            
            if (action.Channel?.Enabled == true)
            {
                string channelName = action.Channel.Name;
            }

            // Everything from here to the rebuild of the playing state, metatext and quality
            // included, runs only when a metadata object is present; without one, metatext and
            // info details are ignored.
            if (action.Metadata != null)
            {
                // Enabled gates only the converter calls; a disabled metadata block still reaches
                // the artwork, metatext and quality steps below.
                if (action.Metadata.Enabled)
                {
                    // The subtitle converter is called with both boolean options false, and the
                    // next-track handler passes the same two values, so the current and next
                    // subtitles are produced the same way.
                    infoTitle = MediaMetadataTitleValueConverter.Convert(action.Metadata.Metadata, this.tagManager);
                    // Gives the artwork address as a string, which is turned into a Uri below.
                    artworkUri = action.Metadata.Metadata.GetHighResArtworkUri();
                    infoSubtitle = MediaMetadataSubtitleValueConverter.Convert(action.Metadata.Metadata, false, false, this.tagManager);
                    infoSubtitle2 = MediaMetadataSubtitle2ValueConverter.Convert(action.Metadata.Metadata, this.tagManager);
                    hintImageUrl = MediaMetadataHintValueConverter.Convert(action.Metadata.Metadata);
                    // Looks the audio URI up under the tag manager's Audio.Uri key; the
                    // null-conditional operator leaves audioUri null when that entry is null
                    // instead of throwing.
                    audioUri = action.Metadata.Metadata[this.tagManager.Audio.Uri]?.Value;
                }

                // A null or empty artwork string gives a null Uri. Any other string goes to the
                // System.Uri constructor, which throws UriFormatException for a relative or
                // malformed address, so such a value makes the whole reduction throw.
                var artworkUriAsUri = !string.IsNullOrEmpty(artworkUri) ? new System.Uri(artworkUri) : null;

                // Metatext only fills the subtitle when the metadata gave none. This also covers
                // the case where metadata is disabled, because infoSubtitle starts out empty.
                // A missing action.Metatext leaves the subtitle as it is.
                if (string.IsNullOrEmpty(infoSubtitle) && action.Metatext?.Enabled == true)
                {
                    infoSubtitle = InfoMetatextTitleValueConverter.Convert(action.Metatext, this.tagManager);
                }

                // Quality text defaults to empty and is replaced only when the action carries info
                // details.
                var infoQuality = string.Empty;

                if (action.InfoDetails is not null)
                {
                    infoQuality = InfoDetailsValueConverter.Convert(action.InfoDetails);
                }

                // Duration, position and all next-track fields are copied from the previous
                // playing state, because this action carries only current-track data;
                // SelectedRoomTime and the two next-metadata handlers are what change those
                // fields.
                playingState = new SelectedRoomPlayingState(
                    artworkUriAsUri,
                    infoTitle,
                    infoSubtitle,
                    infoSubtitle2,
                    infoQuality,
                    state.PlayingState.Duration,
                    state.PlayingState.Seconds,
                    state.PlayingState.HasNextInformation,
                    state.PlayingState.InfoTitleNext,
                    state.PlayingState.InfoSubtitleNext,
                    state.PlayingState.InfoSubtitle2Next,
                    state.PlayingState.ArtworkUriNext,
                    hintImageUrl,
                    audioUri);
            }

            // Only the playing state differs from the input: either the computed one or the
            // default built when Metadata was null.
            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                playingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }

        /// <summary>
        /// Updates duration and position and leaves all track text, artwork and next-track fields
        /// as they are, so time updates do not disturb the displayed metadata.
        /// </summary>
        private SelectedRoomState SelectedRoomTime(SelectedRoomState state, SelectedRoomTime action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                new SelectedRoomPlayingState(
                    state.PlayingState.ArtworkUri,
                    state.PlayingState.InfoTitle,
                    state.PlayingState.InfoSubtitle,
                    state.PlayingState.InfoSubtitle2,
                    state.PlayingState.InfoQuality,
                    action.Duration,
                    action.Seconds,
                    state.PlayingState.HasNextInformation,
                    state.PlayingState.InfoTitleNext,
                    state.PlayingState.InfoSubtitleNext,
                    state.PlayingState.InfoSubtitle2Next,
                    state.PlayingState.ArtworkUriNext,
                    state.PlayingState.HintImageUrl,
                    state.PlayingState.AudioUri),
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Replaces, rather than appends to, the configured source list with the sources in the
        /// action. Each entry's Selected flag is worked out against the current SelectedSourceId,
        /// so a list that arrives after a SourceSelected action already carries the right flag.
        /// Example: with SelectedSourceId s2 and sources s1, s2, s3, only s2 is marked selected. An
        /// empty action list leaves the configured list empty.
        /// </summary>
        private SelectedRoomState SelectedRoomAddConfigured(SelectedRoomState state, SelectedRoomAddConfigured action)
        {
            var configured = new List<SourceState>();
            // Entries keep the action's order, and SourceSelected later writes entries back by
            // their index in this list.
            foreach (var source in action.Sources)
            {
                // Id, udn, name, type and system name are copied from the action's source; only
                // the Selected flag is computed.
                configured.Add(new SourceState(
                    source.Id,
                    source.Udn,
                    source.Name, 
                    source.Type, 
                    source.SystemName,
                    source.Id == state.SourceState.SelectedSourceId));
            }

            // Only the configured list changes; the unconfigured list, the selected id and the
            // invisible count stay as they were.
            var sourceState = new SelectedRoomSourceState(
                state.SourceState.HasSourceControl,
                state.SourceState.SelectedSourceId,
                configured,
                state.SourceState.Unconfigured,
                state.SourceState.NumberOfInvisibleExternalSources);

            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                sourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }


        /// <summary>
        /// Empties the configured list with a new zero-length array but keeps the selected id, so a
        /// later SelectedRoomAddConfigured can still flag the matching entry.
        /// </summary>
        private SelectedRoomState SelectedRoomClearConfigured(SelectedRoomState state, SelectedRoomClearConfigured action)
            => new SelectedRoomState(
                state.Id, 
                state.Name,
                state.Standby,
                state.Listeners,
                new SelectedRoomSourceState(
                    state.SourceState.HasSourceControl, 
                    state.SourceState.SelectedSourceId,
                    new SourceState[0],
                    state.SourceState.Unconfigured,
                    state.SourceState.NumberOfInvisibleExternalSources),
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Works like SelectedRoomAddConfigured but on the unconfigured list: it replaces that list
        /// and flags the entry whose id equals the current SelectedSourceId, leaving the configured
        /// list untouched.
        /// </summary>
        private SelectedRoomState SelectedRoomAddUnconfigured(SelectedRoomState state, SelectedRoomAddUnconfigured action)
        {
            var unconfigured = new List<SourceState>();
            foreach (var source in action.Sources)
            {
                unconfigured.Add(new SourceState(
                    source.Id,
                    source.Udn,
                    source.Name,
                    source.Type,
                    source.SystemName,
                    source.Id == state.SourceState.SelectedSourceId));
            }

            var sourceState = new SelectedRoomSourceState(
                state.SourceState.HasSourceControl,
                state.SourceState.SelectedSourceId,
                state.SourceState.Configured,
                unconfigured,
                state.SourceState.NumberOfInvisibleExternalSources);

            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                sourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }


        /// <summary>
        /// Empties only the unconfigured list; the configured list and the selected id are kept.
        /// </summary>
        private SelectedRoomState SelectedRoomClearUnconfigured(SelectedRoomState state, SelectedRoomClearUnconfigured action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                new SelectedRoomSourceState(
                    state.SourceState.HasSourceControl,
                    state.SourceState.SelectedSourceId,
                    state.SourceState.Configured,
                    new SourceState[0],
                    state.SourceState.NumberOfInvisibleExternalSources),
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);

        /// <summary>
        /// Stores the count of invisible external sources exactly as given; no range check is made,
        /// so any number the action carries is kept.
        /// </summary>
        private SelectedRoomState SetInvisibleExternalSourceCount(SelectedRoomState state, SelectedRoomSetInvisibleExternalSourceCount action)
        {
            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                new SelectedRoomSourceState(
                    state.SourceState.HasSourceControl,
                    state.SourceState.SelectedSourceId,
                    state.SourceState.Configured,
                    state.SourceState.Unconfigured,
                    action.Count),
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }


        /// <summary>
        /// Sets whether the room has master volume. Like every room volume handler below, it
        /// rebuilds VolumeState from the current one and passes state.Standby, the room's standby
        /// flag, as the last argument rather than VolumeState's own copy.
        /// </summary>
        private SelectedRoomState SelectedRoomHasMasterVolume(SelectedRoomState state, SelectedRoomHasMasterVolume action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    action.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    state.VolumeState.MasterMute,
                    state.VolumeState.Mute,
                    state.VolumeState.HasVolume,
                    state.VolumeState.Volume,
                    state.VolumeState.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Changes only the master mute flag in the room volume state.
        /// </summary>
        private SelectedRoomState SelectedRoomMasterMute(SelectedRoomState state, SelectedRoomMasterMute action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    action.MasterMute,
                    state.VolumeState.Mute,
                    state.VolumeState.HasVolume,
                    state.VolumeState.Volume,
                    state.VolumeState.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Stores the master volume from the action unchanged; no clamping is applied here.
        /// </summary>
        private SelectedRoomState SelectedRoomMasterVolume(SelectedRoomState state, SelectedRoomMasterVolume action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    action.MasterVolume,
                    state.VolumeState.MasterMute,
                    state.VolumeState.Mute,
                    state.VolumeState.HasVolume,
                    state.VolumeState.Volume,
                    state.VolumeState.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Sets whether the room itself has a volume control, keeping the stored volume and mute
        /// values.
        /// </summary>
        private SelectedRoomState SelectedRoomHasVolume(SelectedRoomState state, SelectedRoomHasVolume action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    state.VolumeState.MasterMute,
                    state.VolumeState.Mute,
                    action.HasVolume,
                    state.VolumeState.Volume,
                    state.VolumeState.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Updates the room mute flag; master mute is a separate field and is not touched.
        /// </summary>
        private SelectedRoomState SelectedRoomMute(SelectedRoomState state, SelectedRoomMute action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    state.VolumeState.MasterMute,
                    action.Mute,
                    state.VolumeState.HasVolume,
                    state.VolumeState.Volume,
                    state.VolumeState.VolumeLimit,
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Stores the room volume as given. It is not checked against VolumeLimit here, so a value
        /// above the limit is kept as it is.
        /// </summary>
        private SelectedRoomState SelectedRoomVolume(SelectedRoomState state, SelectedRoomVolume action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    state.VolumeState.MasterMute,
                    state.VolumeState.Mute,
                    state.VolumeState.HasVolume,
                    action.Volume,
                    state.VolumeState.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Replaces the room volume limit; the current Volume is not lowered to fit a smaller
        /// limit.
        /// </summary>
        private SelectedRoomState SelectedRoomVolumeLimit(SelectedRoomState state, SelectedRoomVolumeLimit action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                new SelectedRoomVolumeState(
                    state.VolumeState.HasMasterVolume,
                    state.VolumeState.MasterVolume,
                    state.VolumeState.MasterMute,
                    state.VolumeState.Mute,
                    state.VolumeState.HasVolume,
                    state.VolumeState.Volume,
                    action.VolumeLimit, 
                    state.VolumeState.GroupingState,
                    state.Standby),
                state.RoomGroupingState);


        /// <summary>
        /// Each capability handler from here through shuffle rebuilds the transport state with one
        /// field taken from the action and the other eight copied, in the constructor's order:
        /// transport state, pause, stop, next, prev, seek, play mode, repeat, shuffle.
        /// </summary>
        private SelectedRoomState SelectedRoomCanPause(SelectedRoomState state, SelectedRoomCanPause action)
            => new SelectedRoomState(
                state.Id, 
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState, 
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    action.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode, 
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets only CanStop.
        /// </summary>
        private SelectedRoomState SelectedRoomCanStop(SelectedRoomState state, SelectedRoomCanStop action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    action.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets only CanNext.
        /// </summary>
        private SelectedRoomState SelectedRoomCanNext(SelectedRoomState state, SelectedRoomCanNext action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    action.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets only CanPrev.
        /// </summary>
        private SelectedRoomState SelectedRoomCanPrev(SelectedRoomState state, SelectedRoomCanPrev action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    action.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets only CanSeek.
        /// </summary>
        private SelectedRoomState SelectedRoomCanSeek(SelectedRoomState state, SelectedRoomCanSeek action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    action.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Sets only HasPlayMode; the repeat and shuffle values are kept even when play mode
        /// becomes unavailable.
        /// </summary>
        private SelectedRoomState SelectedRoomHasPlayMode(SelectedRoomState state, SelectedRoomHasPlayMode action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    action.HasPlayMode,
                    state.TransportState.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Stores the repeat setting from the action in the eighth constructor slot.
        /// </summary>
        private SelectedRoomState SelectedRoomRepeat(SelectedRoomState state, SelectedRoomRepeat action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    action.Repeat,
                    state.TransportState.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Stores the shuffle setting from the action, which is the last constructor argument.
        /// </summary>
        private SelectedRoomState SelectedRoomShuffle(SelectedRoomState state, SelectedRoomShuffle action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                new SelectedRoomPlayingTransportState(
                    state.TransportState.TransportState,
                    state.TransportState.CanPause,
                    state.TransportState.CanStop,
                    state.TransportState.CanNext,
                    state.TransportState.CanPrev,
                    state.TransportState.CanSeek,
                    state.TransportState.HasPlayMode,
                    state.TransportState.Repeat,
                    action.Shuffle),
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Moves the Selected flag to the source whose id is action.SourceId, across both lists,
        /// and records that id as SelectedSourceId. The code edits working copies of the two lists
        /// by index while the search queries run over the original lists; the indices line up
        /// because the copies keep the same order. Example: with configured [A selected, B],
        /// unconfigured [C] and action C, A's flag is cleared at index 0, C is flagged at index 0
        /// of the unconfigured copy, and SelectedSourceId becomes C.
        /// </summary>
        private SelectedRoomState SourceSelected(SelectedRoomState state, SourceSelected action)
        {
            // The copies are what get written to, so the previous state's lists are left as they
            // were.
            var configured = new List<SourceState>(state.SourceState.Configured);
            var unconfigured = new List<SourceState>(state.SourceState.Unconfigured);

            // Finds the currently flagged configured source together with its index. The query is
            // lazy and is evaluated again by Any and by each First call.
            var isSelectedConfigured = state.SourceState.Configured
                .Select((s, i) => new { Source = s, Index = i })
                .Where(s => s.Source.Selected);
            // Only the first flagged entry is cleared; if more than one were flagged, the others
            // keep their flag.
            if (isSelectedConfigured.Any())
            {
                var oldSelectedConfigured = isSelectedConfigured.First().Source;
                var newSelectedConfigured = new SourceState(
                    oldSelectedConfigured.Id,
                    oldSelectedConfigured.Udn,
                    oldSelectedConfigured.Name,
                    oldSelectedConfigured.Type,
                    oldSelectedConfigured.SystemName,
                    false);
                // Puts a rebuilt copy with Selected false in place of the old entry; the
                // SourceState is rebuilt rather than edited.
                configured[isSelectedConfigured.First().Index] = newSelectedConfigured;
            }

            // The unconfigured list is searched separately, so a flagged source loses its flag
            // whichever list it sits in.
            var isSelectedUnconfigured = state.SourceState.Unconfigured
                .Select((s, i) => new { Source = s, Index = i })
                .Where(s => s.Source.Selected);
            if (isSelectedUnconfigured.Any())
            {
                var oldSelectedUnconfigured = isSelectedUnconfigured.First().Source;
                var newSelectedUnconfigured = new SourceState(
                    oldSelectedUnconfigured.Id,
                    oldSelectedUnconfigured.Udn,
                    oldSelectedUnconfigured.Name,
                    oldSelectedUnconfigured.Type,
                    oldSelectedUnconfigured.SystemName,
                    false);
                unconfigured[isSelectedUnconfigured.First().Index] = newSelectedUnconfigured;
            }

            // Searches the original configured list by id. If the new id equals the old selection,
            // the entry cleared above is overwritten again with Selected true, built from the
            // original source.
            var isNewSelectedConfigured = state.SourceState.Configured
                .Select((s, i) => new { Source = s, Index = i })
                .Where(s => s.Source.Id == action.SourceId);
            // When several entries share the id, only the first one is flagged.
            if (isNewSelectedConfigured.Any())
            {
                var newSelectedConfigured = isNewSelectedConfigured.First().Source;
                var oldSelectedConfigured = new SourceState(
                    newSelectedConfigured.Id,
                    newSelectedConfigured.Udn,
                    newSelectedConfigured.Name,
                    newSelectedConfigured.Type,
                    newSelectedConfigured.SystemName,
                    true);
                configured[isNewSelectedConfigured.First().Index] = oldSelectedConfigured;
            }

            // The new id is looked up in the unconfigured list as well, so a source present in
            // both lists is flagged in both.
            var isNewSelectedUnconfigured = state.SourceState.Unconfigured
                .Select((s, i) => new { Source = s, Index = i })
                .Where(s => s.Source.Id == action.SourceId);
            if (isNewSelectedUnconfigured.Any())
            {
                var newSelectedUnconfigured = isNewSelectedUnconfigured.First().Source;
                var oldSelectedUnconfigured = new SourceState(
                    newSelectedUnconfigured.Id,
                    newSelectedUnconfigured.Udn,
                    newSelectedUnconfigured.Name,
                    newSelectedUnconfigured.Type,
                    newSelectedUnconfigured.SystemName,
                    true);
                unconfigured[isNewSelectedUnconfigured.First().Index] = oldSelectedUnconfigured;
            }

            // SelectedSourceId is taken from the action even when the id matched no entry. In that
            // case neither list has a flagged source, and a later add action containing that id
            // would flag it.
            var sourceState = new SelectedRoomSourceState(
                state.SourceState.HasSourceControl,
                action.SourceId,
                configured,
                unconfigured,
                state.SourceState.NumberOfInvisibleExternalSources);

            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                sourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }


        /// <summary>
        /// Makes sure the added room has a listener entry. An existing entry is rebuilt with the
        /// same values, and an unknown room gets a default volume state. Example: with listeners
        /// {a, b}, adding c gives {a, b, c} with c at defaults, while adding a again leaves a's
        /// values as they were.
        /// </summary>
        private SelectedRoomState SelectedRoomAddToGroup(SelectedRoomState state, SelectedRoomAddToGroup action)
        {
            // Works on a copy, so the previous state's listener map stays unchanged.
            var newState = CreateNewListenersState(state.Listeners);
            // Reads the current entry if there is one; otherwise a default volume state takes its
            // place.
            var oldRoomVolume = newState.ContainsKey(action.AddRoomId) ? newState[action.AddRoomId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                oldRoomVolume.HasVolume,
                oldRoomVolume.Volume,
                oldRoomVolume.VolumeLimit,
                oldRoomVolume.GroupingState,
                oldRoomVolume.Standby);
            // Assigning through the indexer inserts or replaces, so this line both adds new
            // members and refreshes existing ones.
            newState[action.AddRoomId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);

        }

        /// <summary>
        /// Removes the room from the listener copy. Dictionary.Remove returns false for an absent
        /// key instead of throwing, so removing an unknown room leaves the map as it was.
        /// </summary>
        private SelectedRoomState SelectedRoomRemoveFromGroup(SelectedRoomState state, SelectedRoomRemoveFromGroup action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            newState.Remove(action.RoomId);

            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                newState,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }

        /// <summary>
        /// Sets HasVolume for one listener. An id not yet in the map gets a default volume state
        /// with only this field set, so listener actions can add entries as well as update them.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerHasVolume(SelectedRoomState state, SelectedRoomListenerHasVolume action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                action.HasVolume,
                oldRoomVolume.Volume,
                oldRoomVolume.VolumeLimit,
                oldRoomVolume.GroupingState,
                oldRoomVolume.Standby);
            // Assigning through the indexer replaces or inserts, so the key is present afterwards
            // either way.
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }

        /// <summary>
        /// Sets one listener's volume and creates a default entry for an unknown id; the value is
        /// stored without comparing it to that listener's limit.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerVolume(SelectedRoomState state, SelectedRoomListenerVolume action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                oldRoomVolume.HasVolume,
                action.Volume,
                oldRoomVolume.VolumeLimit,
                oldRoomVolume.GroupingState,
                oldRoomVolume.Standby);
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }

        /// <summary>
        /// Sets one listener's mute flag; other listeners and the room's own mute are unaffected.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerMute(SelectedRoomState state, SelectedRoomListenerMute action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                action.Mute,
                oldRoomVolume.HasVolume,
                oldRoomVolume.Volume,
                oldRoomVolume.VolumeLimit,
                oldRoomVolume.GroupingState,
                oldRoomVolume.Standby);
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }

        /// <summary>
        /// Sets one listener's volume limit without adjusting its stored volume.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerVolumeLimit(SelectedRoomState state, SelectedRoomListenerVolumeLimit action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                oldRoomVolume.HasVolume,
                oldRoomVolume.Volume,
                action.VolumeLimit,
                oldRoomVolume.GroupingState,
                oldRoomVolume.Standby);
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }

        /// <summary>
        /// Stores grouping information in the listener's GroupingState slot;
        /// SelectedRoomSetGroupingState does the same job for the room itself.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerGroupingInfo(SelectedRoomState state, SelectedRoomListenerGroupingInfo action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                oldRoomVolume.HasVolume,
                oldRoomVolume.Volume,
                oldRoomVolume.VolumeLimit,
                action.GroupingInfo,
                oldRoomVolume.Standby);
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }


        /// <summary>
        /// Sets the listener's own standby flag. The room volume handlers take standby from the
        /// room, but listener entries keep whatever value was last written here, or the value held
        /// by a freshly created entry.
        /// </summary>
        private SelectedRoomState SelectedRoomListenerStandby(SelectedRoomState state, SelectedRoomListenerStandby action)
        {
            var newState = CreateNewListenersState(state.Listeners);
            var oldRoomVolume = newState.ContainsKey(action.ListenerId) ? newState[action.ListenerId] : new SelectedRoomVolumeState();
            var newRoomVolume = new SelectedRoomVolumeState(
                oldRoomVolume.HasMasterVolume,
                oldRoomVolume.MasterVolume,
                oldRoomVolume.MasterMute,
                oldRoomVolume.Mute,
                oldRoomVolume.HasVolume,
                oldRoomVolume.Volume,
                oldRoomVolume.VolumeLimit,
                oldRoomVolume.GroupingState,
                action.Standby);
            newState[action.ListenerId] = newRoomVolume;

            return new SelectedRoomState(
                    state.Id,
                    state.Name,
                    state.Standby,
                    newState,
                    state.SourceState,
                    state.PlayingState,
                    state.TransportState,
                    state.VolumeState,
                    state.RoomGroupingState);
        }


        /// <summary>
        /// Changes only HasNextInformation; the next-track text and artwork are left in place, so
        /// they are kept while the flag is false.
        /// </summary>
        private SelectedRoomState SelectedRoomSetHasNextPlayingMetadata(SelectedRoomState state, SelectedRoomSetHasNextPlayingMetadata action)
            => new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                new SelectedRoomPlayingState(
                    state.PlayingState.ArtworkUri,
                    state.PlayingState.InfoTitle,
                    state.PlayingState.InfoSubtitle,
                    state.PlayingState.InfoSubtitle2,
                    state.PlayingState.InfoQuality,
                    state.PlayingState.Duration,
                    state.PlayingState.Seconds,
                    action.HasNextInformation,
                    state.PlayingState.InfoTitleNext,
                    state.PlayingState.InfoSubtitleNext,
                    state.PlayingState.InfoSubtitle2Next,
                    state.PlayingState.ArtworkUriNext,
                    state.PlayingState.HintImageUrl,
                    state.PlayingState.AudioUri),
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);


        /// <summary>
        /// Fills the next-track fields from the action's metadata with the same converters used for
        /// the current track, minus hint and audio. Unlike SelectedRoomInfo, the fields default to
        /// empty strings rather than null. A null or disabled metadata block clears only the
        /// next-track fields instead of resetting the whole playing state, and HasNextInformation
        /// is not changed here.
        /// </summary>
        private SelectedRoomState SelectedRoomSetNextPlayingMetadata(SelectedRoomState state, SelectedRoomSetNextPlayingMetadata action)
        {
            // These empty strings are what the next-track fields hold whenever metadata is missing
            // or disabled.
            string infoTitle = string.Empty;
            string artworkUri = string.Empty;
            string infoSubtitle = string.Empty;
            string infoSubtitle2 = string.Empty;

            // Both a null Metadata and a disabled one skip the converters.
            if (action.Metadata != null && action.Metadata.Enabled)
            {
                infoTitle = MediaMetadataTitleValueConverter.Convert(action.Metadata.Metadata, this.tagManager);
                artworkUri = action.Metadata.Metadata.GetHighResArtworkUri();
                infoSubtitle = MediaMetadataSubtitleValueConverter.Convert(action.Metadata.Metadata, false, false, this.tagManager);
                infoSubtitle2 = MediaMetadataSubtitle2ValueConverter.Convert(action.Metadata.Metadata, this.tagManager);
            }

            // Empty artwork gives a null ArtworkUriNext; a non-empty but relative or malformed
            // string makes the Uri constructor throw UriFormatException.
            var artworkUriAsUri = !string.IsNullOrEmpty(artworkUri) ? new System.Uri(artworkUri) : null;

            // Current-track fields, timing, hint and audio are copied through; only the four
            // next-track values come from this action.
            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                new SelectedRoomPlayingState(
                    state.PlayingState.ArtworkUri,
                    state.PlayingState.InfoTitle,
                    state.PlayingState.InfoSubtitle,
                    state.PlayingState.InfoSubtitle2,
                    state.PlayingState.InfoQuality,
                    state.PlayingState.Duration,
                    state.PlayingState.Seconds,
                    state.PlayingState.HasNextInformation,
                    infoTitle,
                    infoSubtitle,
                    infoSubtitle2,
                    artworkUriAsUri,
                    state.PlayingState.HintImageUrl,
                    state.PlayingState.AudioUri),
                state.TransportState,
                state.VolumeState,
                state.RoomGroupingState);
        }


        /// <summary>
        /// Writes the same grouping value into two places, the room VolumeState's GroupingState and
        /// the top-level RoomGroupingState, so both hold the same value after this action.
        /// </summary>
        private SelectedRoomState SelectedRoomSetGroupingState(SelectedRoomState state, SelectedRoomSetGroupingState action)
        {
            // Standby comes from the room's flag here too, as in the room volume handlers.
            var volumeState = new SelectedRoomVolumeState(
                state.VolumeState.HasMasterVolume,
                state.VolumeState.MasterVolume,
                state.VolumeState.MasterMute,
                state.VolumeState.Mute,
                state.VolumeState.HasVolume,
                state.VolumeState.Volume,
                state.VolumeState.VolumeLimit,
                action.GroupingState,
                state.Standby);

            // The action's grouping state goes into the last argument, replacing the room grouping
            // state alongside the rebuilt volume state.
            return new SelectedRoomState(
                state.Id,
                state.Name,
                state.Standby,
                state.Listeners,
                state.SourceState,
                state.PlayingState,
                state.TransportState,
                volumeState,
                action.GroupingState);
        }

        /// <summary>
        /// Returns a new mutable dictionary holding the same keys and values as the read-only
        /// input, so handlers can add, replace or remove entries without touching the previous
        /// state. An empty input gives an empty dictionary.
        /// </summary>
        private Dictionary<string, SelectedRoomVolumeState> CreateNewListenersState(IReadOnlyDictionary<string, SelectedRoomVolumeState> oldState)
        {
            var newListeners = new Dictionary<string, SelectedRoomVolumeState>();
            // Each key comes from a map keyed by listener id, so Add meets no duplicates while
            // copying.
            foreach (var listener in oldState)
            {
                newListeners.Add(listener.Key, listener.Value);
            }
            return newListeners;
        }
    }
}
