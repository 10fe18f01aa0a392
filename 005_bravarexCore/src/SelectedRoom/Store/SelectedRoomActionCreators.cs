/*
 * Defines the Redux actions for the selected-room feature as small immutable payload classes, each
 * filled once by its constructor and exposed through read-only properties. Every class but
 * RoomClearIfSelected carries a RoomId naming its room, alongside payload values such as a flag, a
 * volume, a time, a source id, info objects or a list. No constructor checks its arguments, so
 * null ids or lists pass straight through to whatever receives the dispatched action. The classes
 * hold no behaviour and are told apart only by their type, so pairs with identical fields, such as
 * SelectedRoomSetMute and SelectedRoomMute, stay distinct only because they are different classes.
 */
using System.Collections.Generic;
using Core.Common.Redux;
using bravarex.Core.SelectedRoom.Models;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.SelectedRoom.Store
{
    // Room Zone
    internal class RoomClearIfSelected : IAction
    {
        /// <summary>
        /// The target is held in Id rather than RoomId, the only action here named that way.
        /// </summary>
        public RoomClearIfSelected(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    internal class SelectedRoomId : IAction
    {
        /// <summary>
        /// Holds only the room id, with no other payload.
        /// </summary>
        public SelectedRoomId(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    // Room Zone
    internal class SelectedRoomListeners : IAction
    {
        /// <summary>
        /// Listeners keeps the given reference and is never enumerated here. A lazy sequence is
        /// therefore evaluated later by whoever reads it, possibly more than once, and later
        /// changes to an underlying list stay visible.
        /// </summary>
        public SelectedRoomListeners(string roomId, IEnumerable<string> listeners)
        {
            RoomId = roomId;
            Listeners = listeners;
        }

        public string RoomId { get; }
        public IEnumerable<string> Listeners { get; }
    }

    internal class SelectedRoomSetStandby : IAction
    {
        /// <summary>
        /// Standby is a plain bool here, while SelectedRoomStandby further down carries an EStandby
        /// value instead.
        /// </summary>
        public SelectedRoomSetStandby(string roomId, bool value)
        {
            RoomId = roomId;
            Value = value;
        }

        public string RoomId { get; }
        public bool Value { get; }
    }

    internal class SelectedRoomAddToGroup : IAction
    {
        /// <summary>
        /// Carries two room ids, RoomId and AddRoomId, in that constructor order. Both are stored
        /// without any check that they differ.
        /// </summary>
        public SelectedRoomAddToGroup(string roomId, string addRoomId)
        {
            RoomId = roomId;
            AddRoomId = addRoomId;
        }

        public string RoomId { get; }
        public string AddRoomId { get; }
    }

    internal class SelectedRoomRemoveFromGroup : IAction
    {
        /// <summary>
        /// Only one room id is given, unlike SelectedRoomAddToGroup, which carries two.
        /// </summary>
        public SelectedRoomRemoveFromGroup(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    /// <summary>
    /// This action and those that follow name the interface in full as Redux.IAction.
    /// </summary>
    internal class SelectedRoomSetMasterMute : Redux.IAction
    {
        public SelectedRoomSetMasterMute(string roomId, bool mute)
        {
            RoomId = roomId;
            Mute = mute;
        }

        public string RoomId { get; }
        public bool Mute { get; }
    }

    internal class SelectedRoomSetMasterVolume : Redux.IAction
    {
        /// <summary>
        /// Volume is a uint, so a negative level cannot be expressed, and no upper bound is applied
        /// here.
        /// </summary>
        public SelectedRoomSetMasterVolume(string roomId, uint volume)
        {
            RoomId = roomId;
            Volume = volume;
        }

        public string RoomId { get; }
        public uint Volume { get; }
    }

    internal class SelectedRoomMasterVolumeInc : Redux.IAction
    {
        /// <summary>
        /// Carries no step size; the amount of the change is not part of the action.
        /// </summary>
        public SelectedRoomMasterVolumeInc(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomMasterVolumeDec : Redux.IAction
    {
        public SelectedRoomMasterVolumeDec(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomSetMute : Redux.IAction
    {
        public SelectedRoomSetMute(string roomId, bool mute)
        {
            RoomId = roomId;
            Mute = mute;
        }

        public string RoomId { get; }
        public bool Mute { get; }
    }

    internal class SelectedRoomSetVolume : Redux.IAction
    {
        public SelectedRoomSetVolume(string roomId, uint volume)
        {
            RoomId = roomId;
            Volume = volume;
        }

        public string RoomId { get; }
        public uint Volume { get; }
    }

    internal class SelectedRoomVolumeLimit : Redux.IAction
    {
        /// <summary>
        /// VolumeLimit is a uint with no range check here, like the volume actions.
        /// </summary>
        public SelectedRoomVolumeLimit(string roomId, uint volumeLimit)
        {
            RoomId = roomId;
            VolumeLimit = volumeLimit;
        }

        public string RoomId { get; }
        public uint VolumeLimit { get; }
    }

    internal class SelectedRoomSeekAbsolute : Redux.IAction
    {
        /// <summary>
        /// Seconds is a uint, so the position cannot be negative, and nothing here compares it with
        /// a track duration.
        /// </summary>
        public SelectedRoomSeekAbsolute(string roomId, uint seconds)
        {
            RoomId = roomId;
            Seconds = seconds;
        }

        public string RoomId { get; }
        public uint Seconds { get; }
    }

    internal class SelectedRoomCanPause : Redux.IAction
    {
        /// <summary>
        /// CanPause, CanStop, CanNext, CanPrev and CanSeek each pair the room id with a single
        /// bool, one action per capability, so each flag can be sent on its own.
        /// </summary>
        public SelectedRoomCanPause(string roomId, bool canPause)
        {
            RoomId = roomId;
            CanPause = canPause;
        }

        public string RoomId { get; }
        public bool CanPause { get; }
    }

    internal class SelectedRoomCanStop : Redux.IAction
    {
        public SelectedRoomCanStop(string roomId, bool canStop)
        {
            RoomId = roomId;
            CanStop = canStop;
        }

        public string RoomId { get; }
        public bool CanStop { get; }
    }

    internal class SelectedRoomCanNext : Redux.IAction
    {
        public SelectedRoomCanNext(string roomId, bool canNext)
        {
            RoomId = roomId;
            CanNext = canNext;
        }

        public string RoomId { get; }
        public bool CanNext { get; }
    }

    internal class SelectedRoomCanPrev : Redux.IAction
    {
        public SelectedRoomCanPrev(string roomId, bool canPrev)
        {
            RoomId = roomId;
            CanPrev = canPrev;
        }

        public string RoomId { get; }
        public bool CanPrev { get; }
    }

    internal class SelectedRoomCanSeek : Redux.IAction
    {
        public SelectedRoomCanSeek(string roomId, bool canSeek)
        {
            RoomId = roomId;
            CanSeek = canSeek;
        }

        public string RoomId { get; }
        public bool CanSeek { get; }
    }

    internal class SelectedRoomHasPlayMode : Redux.IAction
    {
        /// <summary>
        /// Follows the same one-flag shape as the capability actions above.
        /// </summary>
        public SelectedRoomHasPlayMode(string roomId, bool hasPlayMode)
        {
            RoomId = roomId;
            HasPlayMode = hasPlayMode;
        }

        public string RoomId { get; }
        public bool HasPlayMode { get; }
    }

    internal class SelectedRoomShuffle : Redux.IAction
    {
        /// <summary>
        /// Shuffle and Repeat are separate actions, each carrying one bool for the room.
        /// </summary>
        public SelectedRoomShuffle(string roomId, bool shuffle)
        {
            RoomId = roomId;
            Shuffle = shuffle;
        }

        public string RoomId { get; }
        public bool Shuffle { get; }
    }

    internal class SelectedRoomRepeat : Redux.IAction
    {
        public SelectedRoomRepeat(string roomId, bool repeat)
        {
            RoomId = roomId;
            Repeat = repeat;
        }

        public string RoomId { get; }
        public bool Repeat { get; }
    }

    internal class SelectedRoomVolumeInc : Redux.IAction
    {
        /// <summary>
        /// Like the master volume increment and decrement actions, these carry only the room id and
        /// no step.
        /// </summary>
        public SelectedRoomVolumeInc(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomVolumeDec : Redux.IAction
    {
        public SelectedRoomVolumeDec(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomPlay : IAction
    {
        /// <summary>
        /// Play, Pause, Next, Previous and Stop each hold only the room id, so the class itself is
        /// the whole command.
        /// </summary>
        public SelectedRoomPlay(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomPause : IAction
    {
        public SelectedRoomPause(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }


    internal class SelectedRoomNext : IAction
    {
        public SelectedRoomNext(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomPrevious : IAction
    {
        public SelectedRoomPrevious(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomStop : IAction
    {
        public SelectedRoomStop(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    // Source Changed
    internal class SourcePlay : IAction
    {
        /// <summary>
        /// Pairs a room id with a source id; neither is checked against any list of sources here.
        /// </summary>
        public SourcePlay(string roomId, string sourceId)
        {
            RoomId = roomId;
            SourceId = sourceId;
        }

        public string RoomId { get; }
        public string SourceId { get; }
    }

    internal class SelectedRoomHasSourceControl : IAction
    {
        public SelectedRoomHasSourceControl(string roomId, bool hasSourceControl)
        {
            RoomId = roomId;
            HasSourceControl = hasSourceControl;
        }

        public string RoomId { get; }
        public bool HasSourceControl { get; }
    }

    internal class SelectedRoomTransportState : IAction
    {
        /// <summary>
        /// State is a free-form string rather than an enum, so no set of valid transport states is
        /// enforced at this point.
        /// </summary>
        public SelectedRoomTransportState(string roomId, string state)
        {
            RoomId = roomId;
            State = state;
        }

        public string RoomId { get; }
        public string State { get; }
    }

    // Room Zone
    internal class SelectedRoomStandby : IAction
    {
        /// <summary>
        /// Standby is an EStandby rather than a bool, unlike SelectedRoomSetStandby above.
        /// </summary>
        public SelectedRoomStandby (string roomId, EStandby standby)
        {
            RoomId = roomId;
            Standby = standby;
        }

        public string RoomId { get; }
        public EStandby Standby { get; }
    }

    internal class SelectedRoomInfo : IAction
    {
        /// <summary>
        /// Bundles four info interfaces with the room id. Each is stored as given, and nothing
        /// checks them for null.
        /// </summary>
        public SelectedRoomInfo(string roomId, IInfoChannel channel, IInfoMetadata metadata, IInfoMetatext metatext, IInfoDetails infoDetails)
        {
            RoomId = roomId;
            Channel = channel;
            Metadata = metadata;
            Metatext = metatext;
            InfoDetails = infoDetails;
        }

        public string RoomId { get; }
        public IInfoChannel Channel { get; }
        public IInfoMetadata Metadata { get; }
        public IInfoMetatext Metatext { get; }
        public IInfoDetails InfoDetails { get; }
    }

    internal class SelectedRoomTime : IAction
    {
        /// <summary>
        /// Duration and Seconds are both uints; nothing here requires Seconds to be no greater than
        /// Duration.
        /// </summary>
        public SelectedRoomTime(string roomId, uint duration, uint seconds)
        {
            RoomId = roomId;
            Duration = duration;
            Seconds = seconds;
        }

        public string RoomId { get; }
        public uint Duration { get; }
        public uint Seconds { get; }
    }

    internal class SelectedRoomAddConfigured : IAction
    {
        /// <summary>
        /// Sources keeps the given sequence without copying or enumerating it, so it is read lazily
        /// by whoever consumes the action.
        /// </summary>
        public SelectedRoomAddConfigured(string roomId, IEnumerable<Source> sources)
        {
            RoomId = roomId;
            Sources = sources;
        }

        public string RoomId { get; }
        public IEnumerable<Source> Sources { get; }
    }

    internal class SelectedRoomClearConfigured : IAction
    {
        /// <summary>
        /// Has no payload beside the room id.
        /// </summary>
        public SelectedRoomClearConfigured(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomAddUnconfigured : IAction
    {

        /// <summary>
        /// Has the same fields as SelectedRoomAddConfigured, so only the class tells the two apart.
        /// </summary>
        public SelectedRoomAddUnconfigured(string roomId, IEnumerable<Source> sources)
        {
            RoomId = roomId;
            Sources = sources;
        }

        public string RoomId { get; }
        public IEnumerable<Source> Sources { get; }
    }

    internal class SelectedRoomClearUnconfigured : IAction
    {
        public SelectedRoomClearUnconfigured(string roomId)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    internal class SelectedRoomHasMasterVolume : IAction
    {
        /// <summary>
        /// One bool per room; SelectedRoomHasVolume below has the same shape.
        /// </summary>
        public SelectedRoomHasMasterVolume(string roomId, bool hasMasterVolume)
        {
            RoomId = roomId;
            HasMasterVolume = hasMasterVolume;
        }

        public string RoomId { get; }
        public bool HasMasterVolume { get; }
    }

    // Room Volume Control
    internal class SelectedRoomMasterMute : IAction
    {
        /// <summary>
        /// MasterMute and MasterVolume mirror SelectedRoomSetMasterMute and
        /// SelectedRoomSetMasterVolume field for field, and are told apart only by class.
        /// </summary>
        public SelectedRoomMasterMute(string roomId, bool masterMute)
        {
            RoomId = roomId;
            MasterMute = masterMute;
        }

        public string RoomId { get; }
        public bool MasterMute { get; }
    }

    internal class SelectedRoomMasterVolume : IAction
    {
        public SelectedRoomMasterVolume(string roomId, uint masterVolume)
        {
            RoomId = roomId;
            MasterVolume = masterVolume;
        }

        public string RoomId { get; }
        public uint MasterVolume { get; }
    }

    internal class SelectedRoomHasVolume : IAction
    {
        public SelectedRoomHasVolume(string roomId, bool hasVolume)
        {
            RoomId = roomId;
            HasVolume = hasVolume;
        }

        public string RoomId { get; }
        public bool HasVolume { get; }
    }

    internal class SelectedRoomMute : IAction
    {
        /// <summary>
        /// Has the same fields as SelectedRoomSetMute, so code switching on the action type must
        /// name the right one of the two.
        /// </summary>
        public SelectedRoomMute(string roomId, bool mute)
        {
            RoomId = roomId;
            Mute = mute;
        }

        public string RoomId { get; }
        public bool Mute { get; }
    }
}
