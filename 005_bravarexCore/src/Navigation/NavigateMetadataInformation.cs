/*
 * Describes a metadata navigation request: the snapshot source, media endpoint, preset source,
 * datum or preset it targets, and which special view to show. Each static factory fills in the six
 * constructor arguments for one kind of view and leaves the unused ones null. The JSON constructor
 * and the DefaultValue/Ignore attributes let a value round-trip through Newtonsoft.Json, with null
 * or None fields left out. Equality compares the flags and ids exactly, and then the datums
 * through a comparer when both sides have one, or else the presets.
 */
using System;
using System.ComponentModel;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Navigation.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.Navigation;


public class NavigateMetadataInformation : IEquatable<NavigateMetadataInformation>
{
    /// <summary>
    /// Shared by every Equals call on every instance.
    /// </summary>
    private static readonly MediaDatumComparer kDatumComparer = new (null);
    private static readonly MediaPresetComparer kPresetComparer = new ();

    public static NavigateMetadataInformation ShowInformation(string mediaEndpointId, IMediaDatum datum)
    {
        return new NavigateMetadataInformation(null, mediaEndpointId, null, datum, null, ESpecialNavigationType.ShowInformation);
    }

    public static NavigateMetadataInformation ShowInformation(IMediaPreset preset, string presetSource)
    {
        return new NavigateMetadataInformation(null, null, presetSource, null, preset, ESpecialNavigationType.ShowInformation);
    }

    /// <summary>
    /// The endpoint id is optional here and stays null when it is omitted.
    /// </summary>
    public static NavigateMetadataInformation ShowArtwork(IMediaDatum datum, string? mediaEndpointId = null)
    {
        return new NavigateMetadataInformation(null, mediaEndpointId, null, datum, null, ESpecialNavigationType.ShowArtwork);
    }

    public static NavigateMetadataInformation ShowArtwork(IMediaPreset preset, string presetSource)
    {
        return new NavigateMetadataInformation(null, null, presetSource, null, preset, ESpecialNavigationType.ShowArtwork);
    }

    public static NavigateMetadataInformation BasicNavigation(string mediaEndpointId, IMediaDatum mediaDatum)
    {
        return new NavigateMetadataInformation(null, mediaEndpointId, null, mediaDatum, null, ESpecialNavigationType.None);
    }

    /// <summary>
    /// Refers to a snapshot source alone, with no datum or preset; the preset source may be null.
    /// </summary>
    public static NavigateMetadataInformation ShowActions(string snapshotSourceId, string? presetSource)
    {
        return new NavigateMetadataInformation(snapshotSourceId, null, presetSource, null, null, ESpecialNavigationType.ShowActions);
    }

    /// <summary>
    /// Here the datum is the parent whose actions are shown, together with its endpoint and
    /// snapshot source.
    /// </summary>
    public static NavigateMetadataInformation ShowActions(string snapshotSourceId, string mediaEndpointId, IMediaDatum parentDatum)
    {
        return new NavigateMetadataInformation(snapshotSourceId, mediaEndpointId, null, parentDatum, null, ESpecialNavigationType.ShowActions);
    }

    public static NavigateMetadataInformation ShowSortingOptions(string snapshotSourceId, string mediaEndpointId, IMediaDatum datum)
    {
        return new NavigateMetadataInformation(snapshotSourceId, mediaEndpointId, null, datum, null, ESpecialNavigationType.ShowSortingOptions);
    }

    /// <summary>
    /// This request has no endpoint or source ids, so equality between two of them rests on the
    /// datum comparison alone.
    /// </summary>
    public static NavigateMetadataInformation ShowArtist(IMediaDatum datum)
    {
        return new NavigateMetadataInformation(null, null, null, datum, null, ESpecialNavigationType.ShowArtist);
    }

    public static NavigateMetadataInformation ShowArtist(IMediaPreset preset, string presetSource)
    {
        return new NavigateMetadataInformation(null, null, presetSource, null, preset, ESpecialNavigationType.ShowArtist);
    }

    public static NavigateMetadataInformation ShowPinSelection(string mediaEndpointId, IMediaDatum datum)
    {
        return new NavigateMetadataInformation(null, mediaEndpointId, null, datum, null, ESpecialNavigationType.ShowPinSelection);
    }

    public static NavigateMetadataInformation ShowPinSelection(string mediaEndpointId, IMediaDatum datum,
        ESpecialNavigationType additionalConfiguration)
    {
        // Extra flags are ORed in, so ShowPinSelection | ShowArtwork also passes IsShowArtwork.
        return new NavigateMetadataInformation(null, mediaEndpointId, null, datum, null, ESpecialNavigationType.ShowPinSelection | additionalConfiguration);
    }

    public static NavigateMetadataInformation ShowPinSelection(IMediaPreset preset, string presetSource)
    {
        return new NavigateMetadataInformation(null, null, presetSource, null, preset, ESpecialNavigationType.ShowPinSelection);
    }

    /// <summary>
    /// Newtonsoft matches these parameters to JSON properties by name, so any property left out of
    /// the JSON arrives as null or None.
    /// </summary>
    [JsonConstructor]
    public NavigateMetadataInformation(string? snapshotSourceId, string? mediaEndpointId, string? presetSource, IMediaDatum? datum, IMediaPreset? preset, ESpecialNavigationType specialNavigationType)
    {
        SnapshotSourceId = snapshotSourceId;
        MediaEndpointId = mediaEndpointId;
        PresetSource = presetSource;
        Datum = datum;
        Preset = preset;
        SpecialNavigationType = specialNavigationType;
    }

    /// <summary>
    /// This property, like the others below, is left out of JSON when it equals its DefaultValue.
    /// </summary>
    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? SnapshotSourceId { get; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? MediaEndpointId { get; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? PresetSource { get; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IMediaDatum? Datum { get; }

    [DefaultValue(null)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IMediaPreset? Preset { get; }

    [DefaultValue(ESpecialNavigationType.None)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public ESpecialNavigationType SpecialNavigationType { get; }


    #region IEquatable<NavigateMetadataInformation> Members

    /// <summary>
    /// Two requests are equal only when their flag value matches exactly, so an added flag makes
    /// them differ.
    /// </summary>
    public bool Equals(NavigateMetadataInformation? other)
    {
        if (other is null)
        {
            return false;
        }

        if (SpecialNavigationType != other.SpecialNavigationType)
        {
            return false;
        }

        // The string != operator is ordinal and case-sensitive, and two nulls count as equal.
        if (MediaEndpointId != other.MediaEndpointId
            || SnapshotSourceId != other.SnapshotSourceId
            || PresetSource != other.PresetSource)
        {
            return false;
        }

        // The datum comparer runs only when both sides have a datum. Otherwise the preset comparer
        // decides on its own, and for datum-based requests it then receives null presets.
        if (Datum != null && other.Datum != null)
        {
            return kDatumComparer.Equals(Datum, other.Datum);
        }

        return kPresetComparer.Equals(Preset, other.Preset);
    }

    #endregion
}
