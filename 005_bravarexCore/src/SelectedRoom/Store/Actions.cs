/*
 * Defines immutable action objects for the selected-room store, each constructor only copying its
 * arguments into get-only properties. SelectedRoomMiddleware matches the four play actions and the
 * Deezer logout action by type and turns them into roomsManager calls. The volume, source,
 * next-metadata, external-source-count and grouping actions are not among its cases, so it passes
 * them on to the next dispatcher.
 */
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.SelectedRoom.Store;

// internally raised by events only
class SelectedRoomVolume: IAction
{
    public SelectedRoomVolume(string roomId, uint volume)
    {
        RoomId = roomId;
        Volume = volume;
    }

    public string RoomId { get; }
    public uint Volume { get; }
}

class SourceSelected: IAction
{
    public SourceSelected(string roomId, string sourceId)
    {
        RoomId = roomId;
        SourceId = sourceId;
    }

    public string RoomId { get; }
    public string SourceId { get; }
}

/// <summary>
/// Shared base for the four play variants. The middleware reads TargetSource and Datums from each
/// of them, and reads DatumToStartPlaybackOn only for the from-here variant.
/// </summary>
internal abstract class SelectedRoomPlayAction: IAction
{
    public SelectedRoomPlayAction(
        bravarex.Core.Common.ETargetSource targetSource,
        IEnumerable<IMediaDatum> datums,
        IMediaDatum? datumToStartPlaybackOn = null)
    {
        TargetSource = targetSource;
        // The sequence is kept as the passed reference, not copied. A lazily built enumerable is
        // therefore evaluated only when a consumer iterates it, and later changes to a backing
        // list stay visible.
        Datums = datums;
        DatumToStartPlaybackOn = datumToStartPlaybackOn;
    }

    public bravarex.Core.Common.ETargetSource TargetSource { get; }
    public IEnumerable<IMediaDatum> Datums { get; }

    /// <summary>
    /// Out of <see cref="Datums"/> which one to start playback on, required if
    /// playback is set to <see cref="ETargetSource.SpecifiedSource"/> otherwise discared.
    /// </summary>
    public IMediaDatum? DatumToStartPlaybackOn { get; }
}

class SelectedRoomPlayNow: SelectedRoomPlayAction
{
    public SelectedRoomPlayNow(
        bravarex.Core.Common.ETargetSource targetSource,
        IEnumerable<IMediaDatum> datums) 
        : base(targetSource, datums, null) 
    {

    }
        
}

class SelectedRoomPlayNext : SelectedRoomPlayAction
{
    public SelectedRoomPlayNext(
        bravarex.Core.Common.ETargetSource targetSource, 
        IEnumerable<IMediaDatum> datums) 
        : base(targetSource, datums, null) 
    { 
    
    }
}

class SelectedRoomPlayLater : SelectedRoomPlayAction
{
    public SelectedRoomPlayLater(
        bravarex.Core.Common.ETargetSource targetSource, 
        IEnumerable<IMediaDatum> datums) 
        : base(targetSource, datums, null) 
    { 
         
    }
}

class SelectedRoomPlayFromHere : SelectedRoomPlayAction
{
    /// <summary>
    /// This is the only variant whose start datum is declared non-nullable. Play now, next and
    /// later all pass null to the base.
    /// </summary>
    public SelectedRoomPlayFromHere(
        bravarex.Core.Common.ETargetSource targetSource,
        IEnumerable<IMediaDatum> datums,
        IMediaDatum datumToStartPlaybackOn) 
        : base(targetSource, datums, datumToStartPlaybackOn)
    { 
        
    }
}

class SelectedRoomSetHasNextPlayingMetadata : IAction
{
    public SelectedRoomSetHasNextPlayingMetadata(bool hasNextInformation)
    {
        HasNextInformation = hasNextInformation;
    }
    public bool HasNextInformation { get; }
}

class SelectedRoomSetNextPlayingMetadata: IAction
{
    public SelectedRoomSetNextPlayingMetadata(IInfoMetadata metadata) 
    {
        Metadata = metadata;
    }

    public IInfoMetadata Metadata { get; }
}

/// <summary>
/// This is a struct rather than a class, so it is boxed when handled as an IAction. Created with
/// the parameterless constructor, its Count is 0.
/// </summary>
struct SelectedRoomSetInvisibleExternalSourceCount: IAction
{
    public SelectedRoomSetInvisibleExternalSourceCount(int count)
    {
        Count = count;
    }

    public int Count { get; }
}

class SelectedRoomSetGroupingState : IAction
{
    public SelectedRoomSetGroupingState(string roomId, RoomGroupingState groupingState)
    {
        RoomId = roomId;
        GroupingState = groupingState;
    }

    public string RoomId { get; }
    public RoomGroupingState GroupingState { get; }
}

/// <summary>
/// The middleware stops playback only if this id still equals the selected room's id when the
/// action is handled, and the room's audio URI begins with the Deezer scheme.
/// </summary>
class StopPlaybackIfFromDeezerWhenLoggedOut: IAction
{
    public StopPlaybackIfFromDeezerWhenLoggedOut(string roomIdAtTimeOfLogout)
    {
        RoomIdAtTimeOfLogout = roomIdAtTimeOfLogout;
    }

    /// <summary>
    /// The AVT we were playing on (if any) when user logged out of Deezer
    /// </summary>
    public string RoomIdAtTimeOfLogout { get; }
}
