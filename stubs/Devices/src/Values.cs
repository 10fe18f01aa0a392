// Stand-in of the device side: the plain values the simulated players report (info, zones, presets, snapshots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace Devices
{
    internal record InfoMetadata(bool Enabled, string Uri, IMediaMetadata Metadata) : IInfoMetadata;
    internal record InfoMetatext(bool Enabled, IMediaMetadata Metatext) : IInfoMetatext;
    internal record InfoChannel(bool Enabled, string Name) : IInfoChannel;
    internal record InfoDetails(bool Enabled, uint Duration, uint BitRate, uint BitDepth, uint SampleRate, bool Lossless, string CodecName) : IInfoDetails;
    internal record SenderMetadata(string Name, string Uri, string ArtworkUri) : ISenderMetadata;
    internal record PresetId(string Id) : IMediaPresetIdentifier;
    internal record ZoneReceiver(bool Enabled, bool IsStatic, IZoneSender ZoneSender) : IZoneReceiver;
    internal class PrivacyPolicyDetails : IPrivacyPolicyDetails { }
    internal record EnumValueMetadata(IEnumerable<int> Values) : IEnumValueMetadata;
    internal record StringValueMetadata(int MinLength, int MaxLength) : IStringValueMetadata;

    /// <summary>A setting of house.json "config": enum settings list "enum", string settings "min" and "max"; "reboot" if a change needs one.</summary>
    internal class ConfigKey : IConfigAppKey
    {
        public ConfigKey(string aKey, System.Text.Json.JsonElement aData)
        {
            Key = aKey;
            RequiresReboot = aData.TryGetProperty("reboot", out var reboot) && reboot.GetBoolean();
            EnumValueMetadata = aData.TryGetProperty("enum", out var values) ? new EnumValueMetadata(values.EnumerateArray().Select(v => v.GetInt32()).ToArray()) : null;
            StringValueMetadata = aData.TryGetProperty("max", out var max) ? new StringValueMetadata(aData.GetProperty("min").GetInt32(), max.GetInt32()) : null;
        }

        public string Key { get; }
        public bool RequiresReboot { get; }
        public IEnumValueMetadata EnumValueMetadata { get; }
        public IStringValueMetadata StringValueMetadata { get; }
    }

    /// <summary>An entry of the simulated device (track, station, pin): id, uri and metadata.</summary>
    internal class Entry
    {
        public Entry(uint aId, string aUri, IMediaMetadata aMetadata, uint aDuration = 0)
        {
            Id = aId;
            Uri = aUri;
            Metadata = aMetadata ?? new MediaMetadata();
            Duration = aDuration;
        }

        public uint Id { get; }
        public string Uri { get; }
        public IMediaMetadata Metadata { get; }
        public uint Duration { get; }
    }

    internal class Preset : MediaPreset
    {
        private readonly Func<Task> iPlay;
        private readonly string iId;

        public Preset(Entry aEntry, uint aIndex, bool aSelected, bool aPlaying, Func<Task> aPlay)
            : base(aEntry.Metadata)
        {
            iId = aEntry.Id.ToString();
            iPlay = aPlay;
            Index = aIndex;
            Selected = aSelected;
            Playing = aPlaying;
        }

        public override Task Play() => iPlay();
        public override IMediaPresetIdentifier CreateIdentifier() => new PresetId(iId);
    }

    /// <summary>A fixed list read a fragment at a time; the fragment is handed over on the network thread.</summary>
    internal class Snapshot<T> : IWatchableSnapshot<T>
    {
        private readonly IWatchableThread iThread;
        private readonly T[] iItems;

        public Snapshot(IWatchableThread aThread, IEnumerable<T> aItems)
        {
            iThread = aThread;
            iItems = aItems.ToArray();
        }

        public T[] Items => iItems;
        public uint Total => (uint)iItems.Length;
        public IEnumerable<uint> Alpha => null;

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback)
        {
            var data = iItems.Skip((int)aIndex).Take((int)aCount).ToArray();
            iThread.Schedule(() =>
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    aCallback(new WatchableFragment<T>(aIndex, data));
                }
            });
        }
    }

    internal static class Meta
    {
        public static readonly TagManager Tags = new TagManager();

        public static IMediaMetadata Of(string aTitle, string aUri, string aArtwork = null, string aArtist = null, string aAlbum = null, uint aDuration = 0)
        {
            var metadata = new MediaMetadata();
            metadata.Add(Tags.Audio.Title, aTitle);
            if (aUri != null) metadata.Add(Tags.Audio.Uri, aUri);
            if (aArtwork != null) metadata.Add(Tags.Audio.Artwork, aArtwork);
            if (aArtist != null) metadata.Add(Tags.Audio.Artist, aArtist);
            if (aAlbum != null) metadata.Add(Tags.Audio.Album, aAlbum);
            if (aDuration != 0) metadata.Add(Tags.Audio.Duration, aDuration.ToString());
            return metadata;
        }
    }
}
