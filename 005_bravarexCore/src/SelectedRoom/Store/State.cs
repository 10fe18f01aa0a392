/*
 * Immutable snapshots of what the selected room is playing and which transport controls it offers.
 * Each class has a parameterless constructor that gives an empty state (empty strings, null URIs,
 * zero times, all flags false) and a full constructor that sets every property. There are no
 * setters, so changing a value means building a new instance. SelectedRoomMiddleware reads
 * AudioUri from the playing state to decide whether to stop Deezer playback.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core.SelectedRoom.Store;

public class SelectedRoomPlayingState
{
    public SelectedRoomPlayingState()
    {
        ArtworkUri = null;
        InfoTitle = String.Empty;
        InfoSubtitle = String.Empty;
        InfoSubtitle2 = String.Empty;
        InfoQuality = String.Empty;
        // Duration and Seconds are unsigned, so neither can hold a negative value, and both start
        // at 0.
        Duration = 0;
        Seconds = 0;
        HasNextInformation = false;
        InfoTitleNext = String.Empty;
        InfoSubtitleNext = String.Empty;
        InfoSubtitle2Next = String.Empty;
        ArtworkUriNext = null;
        HintImageUrl = null;
        AudioUri = null;
    }

    public SelectedRoomPlayingState(
        Uri? artworkUri, 
        string infoTitle, 
        string infoSubtitle,
        string infoSubtitle2,
        string infoQuality,
        uint duration, 
        uint seconds,
        bool hasNextInformation,
        string infoTitleNext,
        string infoSubtitleNext,
        string infoSubtitle2Next,
        Uri? artworkUriNext,
        string? hintImageUrl,
        string? audioUri)
    {
        ArtworkUri = artworkUri;
        InfoTitle = infoTitle;
        InfoSubtitle = infoSubtitle;
        InfoSubtitle2 = infoSubtitle2;
        InfoQuality = infoQuality;
        Duration = duration;
        Seconds = seconds;
        HasNextInformation = hasNextInformation;
        InfoTitleNext = infoTitleNext;
        InfoSubtitleNext = infoSubtitleNext;
        InfoSubtitle2Next = infoSubtitle2Next;
        ArtworkUriNext = artworkUriNext;
        HintImageUrl = hintImageUrl;
        AudioUri = audioUri;
    }
    
    public Uri? ArtworkUri { get; }
    public string InfoTitle { get; }
    public string InfoSubtitle { get; }
    public string InfoSubtitle2 { get; }
    public string InfoQuality { get; }
    public uint Duration { get; }
    public uint Seconds { get; }
    /// <summary>
    /// The constructor does not tie HasNextInformation to the Next fields. Those fields keep
    /// whatever values are passed, whether the flag is true or false.
    /// </summary>
    public bool HasNextInformation { get; }
    public string InfoTitleNext { get; }
    public string InfoSubtitleNext { get; }
    public string InfoSubtitle2Next { get; }
    public Uri? ArtworkUriNext { get; }
    public string? HintImageUrl { get; }
    public string? AudioUri { get; }
}

public class SelectedRoomPlayingTransportState
{
    public SelectedRoomPlayingTransportState()
    {
        // An empty string rather than null, so a default instance can be compared or displayed
        // without a null check.
        TransportState = String.Empty;
        CanPause = false;
        CanStop = false;
        CanNext = false;
        CanPrev = false;
        CanSeek = false;
        HasPlayMode = false;
        Repeat = false;
        Shuffle = false;
    }

    /// <summary>
    /// Positional callers must follow this parameter order (next, prev, then seek). It is not the
    /// order in which the properties are declared or assigned.
    /// </summary>
    public SelectedRoomPlayingTransportState(
        string transportState,
        bool canPause,
        bool canStop,
        bool canNext,
        bool canPrev,
        bool canSeek,
        bool hasPlayMode,
        bool repeat,
        bool shuffle)
    {
        TransportState = transportState;
        CanPause = canPause;
        CanStop = canStop;
        CanSeek = canSeek;
        CanNext = canNext;
        CanPrev = canPrev;
        HasPlayMode = hasPlayMode;
        Repeat = repeat;
        Shuffle = shuffle;
    }
    
    public bool CanPause { get; }
    public bool CanStop { get; }
    public bool CanNext { get; }
    public bool CanPrev { get; }
    public bool CanSeek { get; }
    public bool HasPlayMode { get; }
    public bool Repeat { get; }
    public bool Shuffle { get; }
    public string TransportState { get; }
}
