// Stand-in of a player on the network: a simulated room (one device) from house.json that keeps what the app sets
// and reports it back through the watchables; everything runs on the network thread, no protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using meldaTo;

namespace Devices
{
    internal class Player : IStandardRoom, IDevice, IDisposable
    {
        private readonly TopologyNetwork iNetwork;
        private readonly ILog iLog;
        private readonly ZoneGroupingHelper iGrouping;
        private readonly List<Entry> iTracks = new List<Entry>();
        private readonly List<Entry> iStations;
        private readonly Dictionary<uint, Entry> iPins = new Dictionary<uint, Entry>();
        private readonly Dictionary<string, string> iConfigDefaults;
        private readonly Group iGroup;
        private readonly (string SystemName, string Type, bool Visible)[] iSources;
        private uint iNextId;
        private Entry iChannel;
        private Player iListeningTo;

        public Player(TopologyNetwork aNetwork, CpDevice aDevice, ILog aLog)
        {
            var data = aDevice.Data;
            iNetwork = aNetwork;
            iLog = aLog;
            Udn = aDevice.Udn();
            Name = data.GetProperty("room").GetString();
            ProductName = data.GetProperty("name").GetString();
            ModelName = data.GetProperty("model").GetString();
            Location = aDevice.Location;
            ProductId = data.GetProperty("productId").GetString();
            MacAddress = data.GetProperty("mac").GetString();
            SoftwareVersion = data.GetProperty("software").GetString();
            Config = new Dictionary<string, string>();
            ConfigKeys = data.GetProperty("config").EnumerateObject().Select(p => new ConfigKey(p.Name, p.Value)).ToArray();
            iConfigDefaults = data.GetProperty("config").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetProperty("value").GetString());
            ResetConfig();
            PinsMax = data.GetProperty("pinsMax").GetUInt32();
            IsSender = data.GetProperty("sender").GetBoolean();
            Attributes = new[] { "Info", "Time", "Volume", "Pins", "ConfigApp", "Debug", "Cloud" }.Concat(IsSender ? new[] { "Sender" } : new string[0])
                .Concat(data.TryGetProperty("attributes", out var attributes) ? attributes.EnumerateArray().Select(a => a.GetString()) : new string[0]).ToArray();
            iGrouping = new ZoneGroupingHelper(aNetwork, this, aLog);

            iGroup = new Group(this, data);
            iSources = data.GetProperty("sources").EnumerateArray()
                .Select(s => (s.GetProperty("name").GetString(), s.GetProperty("type").GetString(), !s.TryGetProperty("visible", out var v) || v.GetBoolean())).ToArray();
            var sources = ConfiguredSources();
            iStations = data.GetProperty("radio").EnumerateArray().Select(s => Station(s)).ToList();
            foreach (var pin in data.GetProperty("pins").EnumerateArray())
            {
                SetPin((uint)iPins.Count, pin.GetProperty("mode").GetString(), pin.GetProperty("type").GetString(), pin.GetProperty("uri").GetString(), pin.GetProperty("title").GetString(), pin.TryGetProperty("artwork", out var artwork) ? artwork.GetString() : null, false);
            }

            Sources = new Watchable<IEnumerable<ITopologySource>>(aNetwork, "Sources", sources);
            Source = new Watchable<ITopologySource>(aNetwork, "Source", sources[0]);
            Groups = new Watchable<IEnumerable<ITopologyGroup>>(aNetwork, "Groups", new[] { iGroup });
            Standby = new Watchable<EStandby>(aNetwork, "Standby", data.GetProperty("standby").GetBoolean() ? EStandby.eOn : EStandby.eOff);
            Listeners = new WatchableOrdered<IStandardRoom>(aNetwork);
            HasListeners = new Watchable<bool>(aNetwork, "HasListeners", false);
            CanAddListeners = new Watchable<bool>(aNetwork, "CanAddListeners", IsSender);
            ZoneSenderValue = new ZoneSender(this);
            ZoneSender = new Watchable<IZoneSender>(aNetwork, "ZoneSender", ZoneSenderValue);
            ZoneReceiver = new Watchable<IZoneReceiver>(aNetwork, "ZoneReceiver", new ZoneReceiver(sources.Any(s => s.IsReceiverSource()), false, null));
            StaticZoneReceivers = new WatchableOrdered<IStandardRoom>(aNetwork);
            Volume = new VolumeController(this, data.GetProperty("volume").GetUInt32(), data.GetProperty("volumeLimit").GetUInt32());
            ZoneVolumeControllers = new Watchable<IEnumerable<IVolumeController>>(aNetwork, "VolumeControllers", new IVolumeController[] { Volume });
            MasterVolumeController = new Watchable<IVolumeController>(aNetwork, "MasterVolumeController", Volume);
            SenderMetadata = new Watchable<ISenderMetadata>(aNetwork, "Metadata", new SenderMetadata(Name, "sim://sender/" + Udn, null));

            PlaylistId = new Watchable<uint>(aNetwork, "Id", 0);
            PlaylistSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(aNetwork, "Snapshot", new Snapshot<IMediaPreset>(aNetwork, new IMediaPreset[0]));
            InfoCurrentIndex = new Watchable<int>(aNetwork, "InfoCurrentIndex", -1);
            InfoNext = new Watchable<IInfoMetadata>(aNetwork, "InfoNext", new InfoMetadata(false, null, null));
            PlaylistTransport = new Watchable<string>(aNetwork, "TransportState", TransportState.kStopped);
            Repeat = new Watchable<bool>(aNetwork, "Repeat", false);
            Shuffle = new Watchable<bool>(aNetwork, "Shuffle", false);
            RadioSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(aNetwork, "Snapshot", new Snapshot<IMediaPreset>(aNetwork, new IMediaPreset[0]));
            RadioTransport = new Watchable<string>(aNetwork, "TransportState", TransportState.kStopped);
            ReceiverTransport = new Watchable<string>(aNetwork, "TransportState", TransportState.kStopped);
            PinsSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(aNetwork, "Snapshot", new Snapshot<IMediaPreset>(aNetwork, new IMediaPreset[0]));
            PinsSnapshotSparse = new Watchable<IWatchableSnapshot<IMediaPreset>>(aNetwork, "SnapshotSparse", new Snapshot<IMediaPreset>(aNetwork, new IMediaPreset[0]));
            DevicePinCount = new Watchable<uint>(aNetwork, "DevicePinCountSparse", 0);
            Metadata = new Watchable<IInfoMetadata>(aNetwork, "Metadata", new InfoMetadata(false, null, null));
            Metatext = new Watchable<IInfoMetatext>(aNetwork, "Metatext", new InfoMetatext(false, null));
            Channel = new Watchable<IInfoChannel>(aNetwork, "Channel", new InfoChannel(false, null));
            Details = new Watchable<IInfoDetails>(aNetwork, "Details", new InfoDetails(false, 0, 0, 0, 0, false, null));
            Duration = new Watchable<uint>(aNetwork, "Duration", 0);
            Seconds = new Watchable<uint>(aNetwork, "Seconds", 0);
            var associated = data.TryGetProperty("cloudAssociated", out var cloud) && cloud.GetBoolean();
            CloudAccountId = new Watchable<string>(aNetwork, "AccountId", associated ? "device-" + ProductId : string.Empty);
            CloudAssociation = new Watchable<string>(aNetwork, "AssociationStatus", associated ? "Associated" : "NotAssociated");
            Update = new UpdateState(this, data);
            Refresh();
        }

        // A station carries the pin tags a pin of it is set with, so it can be pinned.
        private Entry Station(JsonElement aStation)
        {
            var uri = aStation.GetProperty("uri").GetString();
            return new Entry(++iNextId, uri, PinMetadata("tunein", "station", uri, aStation.GetProperty("title").GetString(), aStation.GetProperty("artwork").GetString()));
        }

        private static MediaMetadata PinMetadata(string aMode, string aType, string aUri, string aTitle, string aArtworkUri)
        {
            var metadata = (MediaMetadata)Meta.Of(aTitle, aUri, aArtworkUri);
            metadata.Add(Meta.Tags.Pins.Mode, aMode);
            metadata.Add(Meta.Tags.Pins.Type, aType);
            metadata.Add(Meta.Tags.Pins.Uri, aUri);
            metadata.Add(Meta.Tags.Pins.Title, aTitle);
            return metadata;
        }

        // IStandardRoom and the device's identity
        public string Id => Udn;
        public string Udn { get; }
        public string Name { get; set; }
        public string ProductName { get; }
        public string ModelName { get; }
        public string Location { get; }
        public string ProductId { get; }
        public string MacAddress { get; }
        public string SoftwareVersion { get; set; }
        public UpdateState Update { get; }
        public string ProductImageUri => "http://127.0.0.1/products/" + ProductId + ".png";
        public string ProductHiresImageUri => "http://127.0.0.1/products/" + ProductId + "-hires.png";
        public string[] Attributes { get; }
        public bool IsSender { get; }
        public Dictionary<string, string> Config { get; }
        public IConfigAppKey[] ConfigKeys { get; }
        public uint PinsMax { get; }
        public ITopologyNetwork Network => iNetwork;

        public Watchable<IEnumerable<ITopologyGroup>> Groups { get; }
        public Watchable<IEnumerable<ITopologySource>> Sources { get; }
        public Watchable<ITopologySource> Source { get; }
        public Watchable<EStandby> Standby { get; }
        public Watchable<IZoneSender> ZoneSender { get; }
        public Watchable<IZoneReceiver> ZoneReceiver { get; }
        public WatchableOrdered<IStandardRoom> StaticZoneReceivers { get; }
        IWatchable<IEnumerable<ITopologyGroup>> IStandardRoom.Groups => Groups;
        IWatchable<IEnumerable<ITopologySource>> IStandardRoom.Sources => Sources;
        IWatchable<ITopologySource> IStandardRoom.Source => Source;
        IWatchable<EStandby> IStandardRoom.Standby => Standby;
        IWatchable<IZoneSender> IStandardRoom.ZoneSender => ZoneSender;
        IWatchable<IZoneReceiver> IStandardRoom.ZoneReceiver => ZoneReceiver;
        IWatchableOrdered<IStandardRoom> IStandardRoom.StaticZoneReceivers => StaticZoneReceivers;

        // The state behind the proxies
        public ZoneSender ZoneSenderValue { get; }
        public WatchableOrdered<IStandardRoom> Listeners { get; }
        public Watchable<bool> HasListeners { get; }
        public Watchable<bool> CanAddListeners { get; }
        public VolumeController Volume { get; }
        public Watchable<IEnumerable<IVolumeController>> ZoneVolumeControllers { get; }
        public Watchable<IVolumeController> MasterVolumeController { get; }
        public Watchable<ISenderMetadata> SenderMetadata { get; }
        public Watchable<uint> PlaylistId { get; }
        public Watchable<IWatchableSnapshot<IMediaPreset>> PlaylistSnapshot { get; }
        public Watchable<int> InfoCurrentIndex { get; }
        public Watchable<IInfoMetadata> InfoNext { get; }
        public Watchable<string> PlaylistTransport { get; }
        public Watchable<bool> Repeat { get; }
        public Watchable<bool> Shuffle { get; }
        public Watchable<IWatchableSnapshot<IMediaPreset>> RadioSnapshot { get; }
        public Watchable<string> RadioTransport { get; }
        public Watchable<string> ReceiverTransport { get; }
        public Watchable<IWatchableSnapshot<IMediaPreset>> PinsSnapshot { get; }
        public Watchable<IWatchableSnapshot<IMediaPreset>> PinsSnapshotSparse { get; }
        public Watchable<uint> DevicePinCount { get; }
        public Watchable<IInfoMetadata> Metadata { get; }
        public Watchable<IInfoMetatext> Metatext { get; }
        public Watchable<IInfoChannel> Channel { get; }
        public Watchable<IInfoDetails> Details { get; }
        public Watchable<uint> Duration { get; }
        public Watchable<uint> Seconds { get; }
        // The cloud service: the device's own account id and its association, kept while the app runs.
        public Watchable<string> CloudAccountId { get; }
        public Watchable<string> CloudAssociation { get; }
        // Changes the device made to its association itself (an answer about it asked before one is out of date).
        public int CloudChanges { get; set; }
        private CancellationTokenSource iCloudFollowing;

        /// <summary>
        /// Once an app uses its cloud service, the device holds the association the cloud holds, as a device signed in to the
        /// cloud is told of it: it asks the cloud (Cloud.Handler, when the start has set it) twice a second.
        /// </summary>
        public void FollowCloud()
        {
            if (iCloudFollowing != null || Cloud.Handler == null) return;
            var following = iCloudFollowing = new CancellationTokenSource();
            var http = new System.Net.Http.HttpClient(Cloud.Handler());
            Task.Run(async () =>
            {
                while (!following.IsCancellationRequested)
                {
                    var changes = CloudChanges;
                    try
                    {
                        using var reply = JsonDocument.Parse(await http.GetStringAsync("https://api.vendor.example/associations/devices/ds/" + ProductId, following.Token));
                        var associated = reply.RootElement.GetProperty("associated").GetBoolean();
                        await Run(() =>
                        {
                            if (changes != CloudChanges || (CloudAssociation.Value == "Associated") == associated) return;
                            CloudAccountId.Update(associated ? "device-" + ProductId : string.Empty);
                            CloudAssociation.Update(associated ? "Associated" : "NotAssociated");
                        });
                    }
                    catch (Exception) when (following.IsCancellationRequested) { break; }
                    // A device goes on asking: a question that fails (its connection reset, say) is asked again at the next turn.
                    catch (Exception e) { iLog.Write("Simulated device {0} can't reach the cloud: {1}\n", Udn, e.Message); }
                    await Task.Delay(500, following.Token).ContinueWith(_ => { });
                }
                http.Dispose();
            });
        }
        public uint TracksMax => 1000;

        public IStandardRoomController CreateController() => new StandardRoomController(this, iLog);
        public IStandardRoomInfo CreateInfoController() => new RoomInfo(this);
        public IStandardRoomTime CreateTimeController() => new RoomTime(this);
        public IZoneVolumeControllerProvider CreateZoneVolumeControllerProvider() => new ZoneVolume(this);

        public void SetStandby(bool aValue) => iNetwork.Execute(() =>
        {
            if (aValue)
            {
                PlaylistTransport.Update(TransportState.kStopped);
                RadioTransport.Update(TransportState.kStopped);
                PlaylistChanged();
            }
            Standby.Update(aValue ? EStandby.eOn : EStandby.eOff);
        });

        /// <summary>Tunes the radio source to the uri and plays it.</summary>
        public Task Play(string aUri, IMediaDatum aDatum) => Run(() => PlayStation(new Entry(++iNextId, aUri, aDatum)));

        /// <summary>Replaces the playlist with the mix and plays it.</summary>
        public Task PlayMix(string aUri) => Run(() =>
        {
            iTracks.Clear();
            Insert(0, aUri, Meta.Of(aUri, aUri), true);
        });

        public Task SetRadioPresetAccount(string aAccount) => Run(() => Config["RadioPresetAccount"] = aAccount);

        public void GroupWith(IStandardRoom aSenderRoom) => iGrouping.GroupWith(aSenderRoom);
        public void UnGroup() => iGrouping.UnGroup();

        // IDevice: a proxy of any service the player has is handed over on the network thread.
        public void Create<T>(Action<T> aCallback, CancellationToken aCancellationToken) where T : IProxy
        {
            iNetwork.Schedule(() =>
            {
                if (!aCancellationToken.IsCancellationRequested && CreateProxy(typeof(T)) is T proxy)
                {
                    aCallback(proxy);
                }
            });
        }

        private IProxy CreateProxy(Type aType)
        {
            if (aType == typeof(IProxyPlaylist)) return new ProxyPlaylist(this);
            if (aType == typeof(IProxyRadio)) return new ProxyRadio(this);
            if (aType == typeof(IProxyReceiver)) return new ProxyReceiver(this);
            if (aType == typeof(IProxySender)) return IsSender ? new ProxySender(this) : null;
            if (aType == typeof(IProxyInfo)) return new ProxyInfo(this);
            if (aType == typeof(IProxyPins)) return new ProxyPins(this);
            if (aType == typeof(IProxyProduct)) return new ProxyProduct(this);
            if (aType == typeof(IProxyConfigApp)) return new ProxyConfigApp(this);
            if (aType == typeof(IProxyDebug)) return new ProxyDebug(this);
            if (aType == typeof(IProxyCloud)) return new ProxyCloud(this);
            iLog.Write("Simulated device {0} has no {1} service\n", Udn, aType.Name);
            return null;
        }

        /// <summary>Runs a command on the network thread; a fault comes back in the task.</summary>
        public Task Run(Action aAction)
        {
            try
            {
                iNetwork.Execute(aAction);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public Task<T> Run<T>(Func<T> aFunction)
        {
            T result = default;
            return Run(() => { result = aFunction(); }).ContinueWith(t => t.IsFaulted ? throw t.Exception.InnerException : result, TaskContinuationOptions.ExecuteSynchronously);
        }

        private ITopologySource SourceOf(string aType) => Sources.Value.First(s => s.Type == aType);

        public void Select(ITopologySource aSource)
        {
            if (Source.Value != aSource)
            {
                if (Source.Value.IsReceiverSource() && iListeningTo != null)
                {
                    Disconnect();
                }
                PlaylistTransport.Update(TransportState.kStopped);
                RadioTransport.Update(TransportState.kStopped);
                Source.Update(aSource);
            }
            Standby.Update(EStandby.eOff);
            Refresh();
        }

        // Playlist: ids are never reused; index is the place in the list.
        public IMediaPresetIdentifier Insert(int aIndex, string aUri, IMediaMetadata aMetadata, bool aPlay)
        {
            if (iTracks.Count >= TracksMax)
            {
                throw new PlaylistFullException();
            }
            var duration = uint.TryParse(aMetadata?[Meta.Tags.Audio.Duration]?.Value, out var d) ? d : 180;
            var track = new Entry(++iNextId, aUri, aMetadata, duration);
            iTracks.Insert(aIndex, track);
            if (aPlay)
            {
                PlayTrack(track.Id);
            }
            PlaylistChanged();
            return new PresetId(track.Id.ToString());
        }

        public int TrackCount => iTracks.Count;

        public void ResetConfig()
        {
            Config.Clear();
            foreach (var pair in iConfigDefaults)
            {
                Config[pair.Key] = pair.Value;
            }
        }

        // A source's name and visibility are its settings "Source.<system name>.Name" and ".Visible" where it has them.
        private ITopologySource[] ConfiguredSources() => iSources.Select((s, i) => (ITopologySource)new Source((uint)i,
            Config.TryGetValue("Source." + s.SystemName + ".Name", out var name) ? name : s.SystemName, s.SystemName, s.Type,
            Config.TryGetValue("Source." + s.SystemName + ".Visible", out var visible) ? visible != "0" : s.Visible, this, iGroup)).ToArray();

        /// <summary>The sources listed again as the settings now name and show them.</summary>
        public void SourcesFollowConfig()
        {
            var sources = ConfiguredSources();
            Sources.Update(sources);
            Source.Update(sources[Source.Value.Index]);
        }

        public int IndexOf(IMediaPresetIdentifier aId) => aId == null ? -1 : iTracks.FindIndex(t => t.Id.ToString() == aId.Id);
        public int CurrentIndex => iTracks.FindIndex(t => t.Id == PlaylistId.Value);

        public void Delete(IMediaPresetIdentifier aId)
        {
            int index = IndexOf(aId);
            if (index < 0)
            {
                return;
            }
            bool current = iTracks[index].Id == PlaylistId.Value;
            iTracks.RemoveAt(index);
            if (current)
            {
                PlaylistId.Update(index < iTracks.Count ? iTracks[index].Id : 0);
                Seconds.Update(0);
            }
            if (iTracks.Count == 0)
            {
                PlaylistTransport.Update(TransportState.kStopped);
            }
            PlaylistChanged();
        }

        public void DeleteAll()
        {
            iTracks.Clear();
            PlaylistId.Update(0);
            PlaylistTransport.Update(TransportState.kStopped);
            PlaylistChanged();
        }

        public void PlayTrack(uint aId)
        {
            PlaylistId.Update(aId);
            Seconds.Update(0);
            Select(SourceOf(SourceExtensions.kSourceTypePlaylist));
            PlaylistTransport.Update(iTracks.Count > 0 ? TransportState.kPlaying : TransportState.kStopped);
            PlaylistChanged();
        }

        public void Skip(int aStep)
        {
            if (iTracks.Count == 0)
            {
                return;
            }
            int index = CurrentIndex + aStep;
            if (index < 0 || index >= iTracks.Count)
            {
                if (!Repeat.Value)
                {
                    PlaylistTransport.Update(TransportState.kStopped);
                    Refresh();
                    return;
                }
                index = (index + iTracks.Count) % iTracks.Count;
            }
            PlayTrack(iTracks[index].Id);
        }

        public void SetTransport(Watchable<string> aTransport, string aState, string aSourceType)
        {
            if (aState == TransportState.kPlaying)
            {
                if (aSourceType == SourceExtensions.kSourceTypePlaylist && PlaylistId.Value == 0 && iTracks.Count > 0)
                {
                    PlaylistId.Update(iTracks[0].Id);
                }
                if (aSourceType == SourceExtensions.kSourceTypeRadio && iChannel == null)
                {
                    iChannel = iStations.FirstOrDefault();
                }
                Select(SourceOf(aSourceType));
            }
            // With nothing to play, the device stays stopped.
            if (aSourceType == SourceExtensions.kSourceTypePlaylist ? iTracks.Count == 0 : aSourceType == SourceExtensions.kSourceTypeRadio && iChannel == null)
            {
                aState = TransportState.kStopped;
            }
            aTransport.Update(aState);
            PlaylistChanged();
        }

        public void Seek(long aSeconds) => Seconds.Update((uint)Math.Clamp(aSeconds, 0, Duration.Value));

        public void PlayStation(Entry aStation)
        {
            iChannel = aStation;
            SetTransport(RadioTransport, TransportState.kPlaying, SourceExtensions.kSourceTypeRadio);
        }

        // Pins: a sparse list of DeviceMaxCount slots.
        public void SetPin(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aArtworkUri, bool aShuffle)
        {
            var metadata = PinMetadata(aMode, aType, aUri, aTitle, aArtworkUri);
            metadata.Add(Meta.Tags.Pins.Shuffle, aShuffle.ToString());
            iPins[aIndex] = new Entry(++iNextId, aUri, metadata);
        }

        public void DeletePin(uint aId)
        {
            foreach (var pin in iPins.Where(p => p.Value.Id == aId).ToArray())
            {
                iPins.Remove(pin.Key);
            }
            Refresh();
        }

        public void SwapPins(uint aIndex1, uint aIndex2)
        {
            iPins.TryGetValue(aIndex1, out var first);
            iPins.TryGetValue(aIndex2, out var second);
            iPins.Remove(aIndex1);
            iPins.Remove(aIndex2);
            if (second != null) iPins[aIndex1] = second;
            if (first != null) iPins[aIndex2] = first;
            Refresh();
        }

        public void PlayPin(Entry aPin)
        {
            // A source pin's uri names the source by its system name: source://invocable?udn=UDN&id=SYSTEMNAME&version=1.
            if (aPin.Metadata[Meta.Tags.Pins.Mode]?.Value == "source")
            {
                var id = aPin.Uri.Substring(aPin.Uri.IndexOf('?') + 1).Split('&').Select(p => p.Split('=', 2)).FirstOrDefault(p => p[0] == "id")?[1];
                Select(Sources.Value.First(s => s.SystemName == id));
            }
            else if (aPin.Metadata[Meta.Tags.Pins.Type]?.Value?.ToLowerInvariant() == "station")
            {
                PlayStation(new Entry(++iNextId, aPin.Uri, aPin.Metadata));
            }
            else
            {
                iTracks.Clear();
                Insert(0, aPin.Uri, aPin.Metadata, true);
            }
        }

        // Zones: a receiver listening to a sender follows the sender's transport state and track.
        public void Listen(ISenderMetadata aMetadata)
        {
            var sender = iNetwork.Players.FirstOrDefault(p => p.SenderMetadata.Value.Uri == aMetadata?.Uri);
            if (sender == null || sender == this || sender.iListeningTo == this)
            {
                return;
            }
            Disconnect();
            Select(SourceOf(SourceExtensions.kSourceTypeReceiver));
            iListeningTo = sender;
            sender.Listeners.Add(this, (uint)sender.Listeners.Values.Count());
            sender.ListenersChanged();
            ListenersChanged();
            ZoneReceiver.Update(new ZoneReceiver(true, false, sender.ZoneSenderValue));
            Refresh();
        }

        public void Disconnect()
        {
            var sender = iListeningTo;
            iListeningTo = null;
            if (sender != null)
            {
                sender.Listeners.Remove(this);
                sender.ListenersChanged();
            }
            ListenersChanged();
            ZoneReceiver.Update(new ZoneReceiver(ZoneReceiver.Value.Enabled, false, null));
            Refresh();
        }

        /// <summary>The zone's volume controllers: the sender first (the room itself when others listen to it), then the room, then its listeners; a room alone has only its own.</summary>
        private void ListenersChanged()
        {
            var listeners = Listeners.Values.Cast<Player>().ToArray();
            HasListeners.Update(listeners.Length > 0);
            var sender = iListeningTo ?? (listeners.Length > 0 ? this : null);
            var zone = sender == null ? new IVolumeController[] { Volume } : new IVolumeController[] { sender.Volume, Volume };
            ZoneVolumeControllers.Update(zone.Concat(listeners.Select(l => l.Volume)).ToArray());
        }

        private void PlaylistChanged()
        {
            int current = CurrentIndex;
            bool playing = PlaylistTransport.Value == TransportState.kPlaying;
            PlaylistSnapshot.Update(new Snapshot<IMediaPreset>(iNetwork, iTracks.Select((t, i) => new Preset(t, (uint)i, i == current, playing && i == current, () => Run(() => PlayTrack(t.Id)))).ToArray()));
            Refresh();
        }

        private (Entry, string) Current()
        {
            var source = Source.Value;
            if (source.IsPlaylistSource()) return (CurrentIndex >= 0 ? iTracks[CurrentIndex] : null, PlaylistTransport.Value);
            if (source.IsRadioSource()) return (iChannel, RadioTransport.Value);
            if (source.IsReceiverSource() && iListeningTo != null) return iListeningTo.Current();
            return (null, TransportState.kStopped);
        }

        /// <summary>Brings the derived state (info, time, next track, radio and pin lists, listeners) in line with the player.</summary>
        public void Refresh()
        {
            var (entry, state) = Current();
            if (Source.Value.IsReceiverSource())
            {
                ReceiverTransport.Update(iListeningTo == null ? TransportState.kStopped : state);
            }
            Metadata.Update(new InfoMetadata(entry != null, entry?.Uri, entry?.Metadata));
            Metatext.Update(new InfoMetatext(entry != null, entry?.Metadata));
            Channel.Update(new InfoChannel(Source.Value.IsRadioSource() && entry != null, entry?.Metadata[Meta.Tags.Audio.Title]?.Value));
            Duration.Update(entry?.Duration ?? 0);
            Details.Update(new InfoDetails(entry != null, entry?.Duration ?? 0, 1411, 16, 44100, true, entry == null ? null : "FLAC"));
            int current = CurrentIndex;
            InfoCurrentIndex.Update(current);
            var next = current >= 0 && current + 1 < iTracks.Count ? iTracks[current + 1] : null;
            InfoNext.Update(new InfoMetadata(next != null, next?.Uri, next?.Metadata));

            uint index = 0;
            bool radioPlaying = Source.Value.IsRadioSource() && RadioTransport.Value == TransportState.kPlaying;
            var stations = iStations.Select(s => new Preset(s, index++, s.Uri == iChannel?.Uri, radioPlaying && s.Uri == iChannel?.Uri, () => Run(() => PlayStation(s)))).ToArray();
            if (!Enumerable.SequenceEqual(stations.Select(Key), ReadAll((Snapshot<IMediaPreset>)RadioSnapshot.Value).Select(Key)))
            {
                RadioSnapshot.Update(new Snapshot<IMediaPreset>(iNetwork, stations));
            }
            // The pins' snapshot has every slot, an empty one as null (the app reads slots by index); the sparse one only the set pins.
            var pins = Enumerable.Range(0, (int)PinsMax).Select(i => iPins.TryGetValue((uint)i, out var p) ? new Preset(p, (uint)i, false, false, () => Run(() => PlayPin(p))) : null).ToArray();
            if (!Enumerable.SequenceEqual(pins.Select(Key), ReadAll((Snapshot<IMediaPreset>)PinsSnapshot.Value).Select(Key)))
            {
                PinsSnapshot.Update(new Snapshot<IMediaPreset>(iNetwork, pins));
                PinsSnapshotSparse.Update(new Snapshot<IMediaPreset>(iNetwork, pins.Where(p => p != null)));
                DevicePinCount.Update((uint)iPins.Count);
            }
            foreach (var listener in Listeners.Values.Cast<Player>())
            {
                listener.Refresh();
            }
        }

        private static IMediaPreset[] ReadAll(Snapshot<IMediaPreset> aSnapshot) => aSnapshot.Items;
        private static string Key(IMediaPreset aPreset) => aPreset == null ? "-" : $"{aPreset.CreateIdentifier().Id}/{aPreset.Selected}/{aPreset.Playing}";

        public void Dispose()
        {
            iCloudFollowing?.Cancel();
            iNetwork.Execute(() => Disconnect());
            iGrouping.Dispose();
        }
    }

    internal class Source : ITopologySource
    {
        private readonly Player iPlayer;

        public Source(uint aIndex, string aName, string aSystemName, string aType, bool aVisible, Player aPlayer, ITopologyGroup aGroup)
        {
            Index = aIndex;
            Name = aName;
            SystemName = aSystemName;
            Type = aType;
            Visible = aVisible;
            iPlayer = aPlayer;
            Group = aGroup;
        }

        public uint Index { get; }
        public string Name { get; }
        public string Type { get; }
        public string SystemName { get; }
        public bool Visible { get; }
        public IDevice Device => iPlayer;
        public ITopologyGroup Group { get; }
        public void Select() => iPlayer.Network.Execute(() => iPlayer.Select(this));
        public override string ToString() => Name;
    }

    internal class Group : ITopologyGroup
    {
        private readonly Player iPlayer;

        /// <summary>The services of house.json "oauth" and "credentials", when the device has them.</summary>
        public Group(Player aPlayer, JsonElement aData)
        {
            iPlayer = aPlayer;
            HasOAuthService = aData.TryGetProperty("oauth", out var oauth);
            HasCredentialsService = aData.TryGetProperty("credentials", out var credentials);
            OAuthService = new Watchable<INeverNull<IProxyOAuth>>(aPlayer.Network, "OAuthService", new NeverNull<IProxyOAuth>(HasOAuthService ? new ProxyOAuth(aPlayer, oauth) : null));
            CredentialsService = new Watchable<INeverNull<IProxyCredentials>>(aPlayer.Network, "CredentialsService",
                new NeverNull<IProxyCredentials>(HasCredentialsService ? new ProxyCredentials(aPlayer, credentials) : null));
        }

        public IDevice Device => iPlayer;
        public IEnumerable<string> Attributes => iPlayer.Attributes;
        public IWatchable<ITopologySource> GroupSource => iPlayer.Source;
        public bool HasTransport => false;
        public bool HasOAuthService { get; }
        public bool HasCredentialsService { get; }
        public IWatchable<INeverNull<IProxyOAuth>> OAuthService { get; }
        public IWatchable<INeverNull<IProxyCredentials>> CredentialsService { get; }
    }

    internal class ZoneSender : IZoneSender
    {
        private readonly Player iPlayer;

        public ZoneSender(Player aPlayer)
        {
            iPlayer = aPlayer;
        }

        public IStandardRoom Room => iPlayer;
        public IDevice Sender => iPlayer.IsSender ? iPlayer : null;
        public IWatchable<bool> HasListeners => iPlayer.HasListeners;
        public IWatchable<bool> CanAddListeners => iPlayer.CanAddListeners;
        public IWatchableOrdered<IStandardRoom> Listeners => iPlayer.Listeners;
    }

    internal class VolumeController : IVolumeController
    {
        private readonly Player iPlayer;
        private readonly Watchable<uint> iVolume;
        private readonly Watchable<bool> iMute;

        public VolumeController(Player aPlayer, uint aVolume, uint aLimit)
        {
            iPlayer = aPlayer;
            iVolume = new Watchable<uint>(aPlayer.Network, "Volume", aVolume);
            iMute = new Watchable<bool>(aPlayer.Network, "Mute", false);
            VolumeLimit = new Watchable<uint>(aPlayer.Network, "VolumeLimit", aLimit);
            HasVolume = new Watchable<bool>(aPlayer.Network, "HasVolume", true);
        }

        public string Id => iPlayer.Id;
        public IStandardRoom Room => iPlayer;
        public IWatchable<bool> HasVolume { get; }
        public IWatchable<bool> Mute => iMute;
        public IWatchable<uint> Volume => iVolume;
        public IWatchable<uint> VolumeLimit { get; }

        public Task SetMute(bool aValue) => iPlayer.Run(() => iMute.Update(aValue));
        public Task SetVolume(uint aValue) => iPlayer.Run(() => iVolume.Update(Math.Min(aValue, VolumeLimit.Value)));
        public Task VolumeInc() => iPlayer.Run(() => iVolume.Update(Math.Min(iVolume.Value + 1, VolumeLimit.Value)));
        public Task VolumeDec() => iPlayer.Run(() => iVolume.Update(iVolume.Value == 0 ? 0 : iVolume.Value - 1));
    }

    /// <summary>The zone's volume controllers, as the player keeps them.</summary>
    internal class ZoneVolume : IZoneVolumeControllerProvider
    {
        private readonly Player iPlayer;

        public ZoneVolume(Player aPlayer)
        {
            iPlayer = aPlayer;
        }

        public IWatchable<IEnumerable<IVolumeController>> VolumeControllers => iPlayer.ZoneVolumeControllers;
        public IWatchable<IVolumeController> MasterVolumeController => iPlayer.MasterVolumeController;
        public IVolumeController VolumeControllerForRoom(string aRoomId) => VolumeControllers.Value.FirstOrDefault(c => c.Id == aRoomId);
        public void Dispose() { }
    }

    internal class RoomInfo : IStandardRoomInfo
    {
        private readonly Player iPlayer;

        public RoomInfo(Player aPlayer)
        {
            iPlayer = aPlayer;
            Active = new Watchable<bool>(aPlayer.Network, "Active", true);
        }

        public string Name => iPlayer.Name;
        public IWatchable<bool> Active { get; }
        public IWatchable<IInfoChannel> Channel => iPlayer.Channel;
        public IWatchable<IInfoDetails> Details => iPlayer.Details;
        public IWatchable<IInfoMetadata> Metadata => iPlayer.Metadata;
        public IWatchable<IInfoMetatext> Metatext => iPlayer.Metatext;
        public void Dispose() { }
    }

    internal class RoomTime : IStandardRoomTime
    {
        private readonly Player iPlayer;

        public RoomTime(Player aPlayer)
        {
            iPlayer = aPlayer;
            Active = new Watchable<bool>(aPlayer.Network, "Active", true);
            HasTime = new Watchable<bool>(aPlayer.Network, "HasTime", true);
        }

        public IWatchable<bool> Active { get; }
        public IWatchable<bool> HasTime { get; }
        public IWatchable<uint> Duration => iPlayer.Duration;
        public IWatchable<uint> Seconds => iPlayer.Seconds;
        public void Dispose() { }
    }
}
