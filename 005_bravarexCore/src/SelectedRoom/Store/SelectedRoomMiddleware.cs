/*
 * Bridges store actions to the rooms manager: each recognised action is unpacked and its fields
 * are handed to the matching IRoomsManager call. The dispatcher built in Dispatch decides, per
 * action type, whether the chain continues. Most handled actions are returned without calling
 * next, the two grouping actions call the manager and then continue, and unmatched actions go
 * straight to next. Only the Deezer logout check reads store state, through storeFn, and it calls
 * the stop handler directly instead of dispatching a new action.
 */
using Redux;
using CyreTro.Os.App;
using bravarex.Core.Common;
using bravarex.Core.House;

namespace bravarex.Core.SelectedRoom.Store;

class SelectedRoomMiddleware
{
    /// <summary>
    /// The function is called each time state is needed rather than once at construction. The state
    /// read therefore reflects the store as it stands when the action is handled.
    /// </summary>
    private readonly Func<IStore<AppState>> storeFn;

    private readonly IRoomsManager roomsManager;

    public SelectedRoomMiddleware(
        IRoomsManager roomsManager,
        Func<IStore<AppState>> storeFn)
    {
        this.storeFn = storeFn;
        this.roomsManager = roomsManager;
    }

    /// <summary>
    /// Follows the usual Redux middleware shape: given the next dispatcher, it returns a dispatcher
    /// that sees each action first.
    /// </summary>
    public Func<Dispatcher, Dispatcher> Dispatch(
        IStore<AppState> store)
    {
        return next => action =>
        {
            switch (action)
            {
                // Each case that returns the action ends dispatch here. Next is not called, so
                // later middleware and the reducers never see the action, and the caller gets the
                // original action back.
                case SelectedRoomSetStandby a: 
                    SelectedRoomSetStandby(a);
                    return action;
                case SelectedRoomSetMasterMute a:
                    SelectedRoomSetMasterMute(a);
                    return action;
                case SelectedRoomSetMasterVolume a:
                    SelectedRoomSetMasterVolume(a);
                    return action;
                case SelectedRoomMasterVolumeInc a:
                    SelectedRoomMasterVolumeInc(a);
                    return action;
                case SelectedRoomMasterVolumeDec a:
                    SelectedRoomMasterVolumeDec(a);
                    return action;
                case SelectedRoomSetMute a: 
                    SelectedRoomSetMute(a);
                    return action;
                case SelectedRoomSetVolume a:
                    SelectedRoomSetVolume(a);
                    return action;
                case SelectedRoomSeekAbsolute a:
                    SelectedRoomSeekAbsolute(a);
                    return action;
                case SelectedRoomVolumeInc a:
                    SelectedRoomVolumeInc(a);
                    return action;
                case SelectedRoomVolumeDec a:
                    SelectedRoomVolumeDec(a);
                    return action;

                // Unlike the cases above, these two break out of the switch. After the manager
                // call, the action therefore also continues to next and reaches the rest of the
                // pipeline.
                case SelectedRoomAddToGroup a:
                    SelectedRoomAddToGroup(a);
                    break;
                case SelectedRoomRemoveFromGroup a:
                    SelectedRoomRemoveFromGroup(a);
                    break;

                case SourcePlay a:
                    SourcePlay(a);
                    return action;
                case SelectedRoomPlay a:
                    SelectedRoomPlay(a);
                    return action;
                case SelectedRoomStop a:
                    SelectedRoomStop(a);
                    return action;
                case SelectedRoomPause a:
                    SelectedRoomPause(a);
                    return action;
                case SelectedRoomPrevious a:
                    SelectedRoomPrevious(a);
                    return action;
                case SelectedRoomNext a:
                    SelectedRoomNext(a);
                    return action;
                case SelectedRoomPlayNow a:
                    SelectedRoomPlayNow(a);
                    return action;
                case SelectedRoomPlayNext a:
                    SelectedRoomPlayNext(a);
                    return action;
                case SelectedRoomPlayLater a:
                    SelectedRoomPlayLater(a);
                    return action;
                case SelectedRoomPlayFromHere a:
                    SelectedRoomPlayFromHere(a);
                    return action;
                case StopPlaybackIfFromDeezerWhenLoggedOut a:
                    StopPlaybackIfFromDeezerWhenLoggedOut(a);
                    return action;
                default:
                    break;
            }
            // Reached only by unmatched actions and by the two grouping actions.
            return next(action);
        };
    }

    private void SelectedRoomSetStandby(SelectedRoomSetStandby action)
    {
        roomsManager.SetStandby(action.RoomId, action.Value);
    }

    private void SelectedRoomSetMasterMute(SelectedRoomSetMasterMute action)
    {
        roomsManager.SetMasterMute(action.RoomId, action.Mute);
    }

    private void SelectedRoomSetMasterVolume(SelectedRoomSetMasterVolume action)
    {
        roomsManager.SetMasterVolume(action.RoomId, action.Volume);
    }

    private void SelectedRoomMasterVolumeInc(SelectedRoomMasterVolumeInc action)
    {
        roomsManager.MasterVolumeInc(action.RoomId);
    }

    private void SelectedRoomMasterVolumeDec(SelectedRoomMasterVolumeDec action)
    {
        roomsManager.MasterVolumeDec(action.RoomId);
    }

    private void SelectedRoomSetMute(SelectedRoomSetMute action)
    {
        roomsManager.SetMute(action.RoomId, action.Mute);
    }

    private void SelectedRoomSeekAbsolute(SelectedRoomSeekAbsolute action)
    {
        roomsManager.Seek(action.RoomId, action.Seconds);
    }

    private void SelectedRoomSetVolume(SelectedRoomSetVolume action)
    {
        roomsManager.SetVolume(action.RoomId, action.Volume);
    }

    private void SelectedRoomVolumeInc(SelectedRoomVolumeInc action)
    {
        roomsManager.VolumeInc(action.RoomId);
    }

    private void SelectedRoomVolumeDec(SelectedRoomVolumeDec action)
    {
        roomsManager.VolumeDec(action.RoomId);
    }

    private void SelectedRoomAddToGroup(SelectedRoomAddToGroup action)
    {
        roomsManager.AddToGroup(action.RoomId, action.AddRoomId);
    }

    private void SelectedRoomRemoveFromGroup(SelectedRoomRemoveFromGroup action)
    {
        roomsManager.RemoveFromGroup(action.RoomId);
    }

    private void SourcePlay(SourcePlay action)
    {
        roomsManager.Play(action.RoomId, action.SourceId);
    }

    /// <summary>
    /// Calls the same manager method name as SourcePlay but passes only the room id, so no source
    /// is chosen here.
    /// </summary>
    private void SelectedRoomPlay(SelectedRoomPlay action)
    {
        roomsManager.Play(action.RoomId);
    }

    private void SelectedRoomPause(SelectedRoomPause action)
    {
        roomsManager.Pause(action.RoomId);
    }

    private void SelectedRoomStop(SelectedRoomStop action)
    {
        roomsManager.Stop(action.RoomId);
    }

    private void SelectedRoomNext(SelectedRoomNext action)
    {
        roomsManager.Next(action.RoomId);
    }

    private void SelectedRoomPrevious(SelectedRoomPrevious action)
    {
        roomsManager.Previous(action.RoomId);
    }

    /// <summary>
    /// The play-queue actions carry no room id. Only the target source and the datums are passed on
    /// to the manager.
    /// </summary>
    private void SelectedRoomPlayNow(SelectedRoomPlayNow action)
    {
        roomsManager.PlayNow(action.TargetSource, action.Datums);
    }

    private void SelectedRoomPlayNext(SelectedRoomPlayNext action)
    {
        roomsManager.PlayNext(action.TargetSource, action.Datums);
    }

    private void SelectedRoomPlayLater(SelectedRoomPlayLater action)
    {
        roomsManager.PlayLater(action.TargetSource, action.Datums);
    }

    private void SelectedRoomPlayFromHere(SelectedRoomPlayFromHere action)
    {
        // This is the only path that forwards a start datum. The from-here action's constructor
        // declares that datum non-nullable.
        roomsManager.PlayFromHere(
            action.TargetSource,
            action.Datums,
            action.DatumToStartPlaybackOn);
    }

    private void StopPlaybackIfFromDeezerWhenLoggedOut(StopPlaybackIfFromDeezerWhenLoggedOut action)
    {
        // Example: a logout reported for room A while room B is selected returns at the id check.
        // With A selected and an audio URI starting with the Deezer scheme, A is stopped.
        var state = storeFn().GetState();
        var selectedRoomState = state.SelectedRoom;
        if (selectedRoomState.Id != action.RoomIdAtTimeOfLogout)
        {
            // currently selected room is not the one that Deezer logged out occurred on
            return;
        }

        var audioUri = selectedRoomState.PlayingState.AudioUri;
        // A null or empty URI, as in a default-constructed playing state, leaves nothing to test,
        // so no stop is issued.
        if (string.IsNullOrEmpty(audioUri))
        {
            return;
        }

        // do a simple check on the Uri to confirm playing on AVT that logged out of Deezer
        // this is only partial protection but likely will cover most scenarios
        if (audioUri.StartsWith("deezer://"))
        {
            // stop playback when logged out
            SelectedRoomStop(new SelectedRoomStop(action.RoomIdAtTimeOfLogout));
        }
    }
}
