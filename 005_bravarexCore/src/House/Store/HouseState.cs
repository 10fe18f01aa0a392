using bravarex.Core.Navigation.Store;
using bravarex.Core.SelectedRoom.Store;

using Newtonsoft.Json;

using CyreTro.Os.App;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace bravarex.Core.House.Store
{
    /// <summary>
    ///     Container for application state on rooms, discovered and retained.
    ///     Also records which room is currently in use, as well as which rooms are known to be available
    ///     or unavailable.
    ///     Also contains additional information about the current state of the house in general and what's currently open,
    ///     such as the state of room discovery, and what routes are currently open by the user.
    /// </summary>
    public class HouseState
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="HouseState"/> class with empty collections.
        /// </summary>
        public HouseState()
        {
            // An empty cache, so GetRootRoomId falls back to the given id and GetRoomLocations
            // returns an empty list.
            RoomCache = new Dictionary<string, RoomState>();
            RoomsAvailable = new List<string>();
            RoomsUnavailable = new List<string>();
            // Starts as searching, so a fresh state reads as discovery in progress rather than as
            // having found no rooms.
            IsSearchingForRooms = true;
            NavigationState = ComponentNavigationState.Empty;
            // Listeners is never null, from either constructor, so readers can look it up without
            // a null check.
            Listeners = new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>();
        }

        /// <summary>
        /// Used when state is deserialised. Only Listeners gets a default; the other collections
        /// are kept as given and may be null.
        /// </summary>
        [JsonConstructor]
        public HouseState(IDictionary<string, RoomState> roomCache,
                          IEnumerable<string> roomsAvailable,
                          IEnumerable<string> roomsUnavailable,
                          string currentRoom,
                          bool isSearchingForRooms,
                          ComponentNavigationState navigationState, 
                          IReadOnlyDictionary<string, IReadOnlyCollection<ListeningRoomState>> listeners)
        {
            RoomCache = roomCache;
            RoomsAvailable = roomsAvailable;
            RoomsUnavailable = roomsUnavailable;
            CurrentRoom = currentRoom;
            IsSearchingForRooms = isSearchingForRooms;
            NavigationState = navigationState;
            Listeners = listeners ?? new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>();
        }

        public IReadOnlyDictionary<string, IReadOnlyCollection<ListeningRoomState>> Listeners { get; }

        public IEnumerable<string> RoomsAvailable { get; }

        public IEnumerable<string> RoomsUnavailable { get; }

        public IDictionary<string, RoomState> RoomCache { get; }

        public string CurrentRoom { get; }

        public bool IsSearchingForRooms { get; }

        public ComponentNavigationState NavigationState { get; }

        /// <summary>
        ///     Gets the Id for the room to which <paramref name="roomId"/> may belong.
        ///     Specifically, if <paramref name="roomId"/> is a UDN for a room that represents
        ///     that room across multiple media networks, returns the Id of the root room for
        ///     which <paramref name="roomId"/> has been provided.
        ///     Or, if <paramref name="roomId"/> is already the Id of a root room, it simply
        ///     returns <paramref name="roomId"/> back to the caller without modification.
        /// </summary>
        internal string GetRootRoomId(string roomId)
        {
            if (!string.IsNullOrEmpty(roomId))
            {
                // Finds the first cached room whose Udn map holds roomId as a key. A room whose
                // Udn is null is skipped, not faulted.
                string rootRoomId = RoomCache?.Keys
                                              .FirstOrDefault(key => RoomCache[key]
                                                                      .Udn?
                                                                     .Keys
                                                                     .Contains(roomId) == true);

                // With no match, roomId is taken to be a root id already, or unknown, and is
                // returned unchanged.
                if (rootRoomId is not null)
                {
                    return rootRoomId;
                }
            }

            // If value does not contain any rooms, such as when pre-rendering,
            // assume we are still getting ready to select rooms and return the existing roomId
            return roomId;
        }

        internal CurrentHouseState GetCurrentHouseState()
        {
            return new CurrentHouseState(this);
        }

        internal IEnumerable<string> GetRoomLocations()
        {
            // Sized for one location per cached room; rooms with a null or empty Location are left
            // out.
            List<string> roomLocations = new List<string>(RoomCache.Count);
            foreach (RoomState roomState in RoomCache.Values)
            {
                if (!string.IsNullOrEmpty(roomState.Location))
                {
                    roomLocations.Add(roomState.Location);
                }
            }

            return roomLocations;
        }

        /// <summary>
        /// A snapshot of the flags read from one HouseState at construction; it does not follow
        /// later changes.
        /// </summary>
        internal struct CurrentHouseState
        {
            public CurrentHouseState(HouseState state)
            {
                // Counts only RoomsAvailable; rooms in RoomsUnavailable or only in the cache do
                // not count as found.
                HasFoundRooms = state.RoomsAvailable.Any();
                IsSearchingForRooms = state.IsSearchingForRooms;

                string currentRoom = state.CurrentRoom;
                HasSelectedRoom = !string.IsNullOrEmpty(currentRoom);
                // Needs a non-empty current room that is in the cache and whose combined discovery
                // state is Available. PartiallyAvailable is not enough.
                SelectedRoomIsAvailable = HasSelectedRoom && state.RoomCache.ContainsKey(currentRoom) &&
                                          state.RoomCache[currentRoom].DiscoveryState == ERoomDiscoveryState.Available;
            }

            public bool HasSelectedRoom { get; }
            public bool SelectedRoomIsAvailable { get; }
            public bool HasFoundRooms { get; }
            public bool IsSearchingForRooms { get; }
        }
    }

    /// <summary>
    /// Represents the state of a room that is receiving music from the user's currently selected room.
    /// </summary>
    public class ListeningRoomState
    {
        public ListeningRoomState()
        {
            Id = string.Empty;
            Name = string.Empty;
            Standby = default;
            IsStaticZoneReceiver = false;
            RoomGroupingInfo = new RoomGroupingState();
        }

        public ListeningRoomState(string id,
                                  string name,
                                  EStandby standby,
                                  bool isStaticZoneReceiver,
                                  RoomGroupingState roomGroupingInfo)
        {
            Id = id;
            Name = name;
            Standby = standby;
            IsStaticZoneReceiver = isStaticZoneReceiver;
            RoomGroupingInfo = roomGroupingInfo;
        }

        /// <summary>
        /// The room name, as labelled by user.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Indicate whether room is in standby or not.
        /// </summary>
        public EStandby Standby { get; }

        /// <summary>
        ///     Indicates whether or not music is being statically streamed from the current room to this room (ie, being sent
        ///     by a Static Sender).
        /// </summary>
        public bool IsStaticZoneReceiver { get; }

        /// <summary>
        ///     Room grouping information
        /// </summary>
        public RoomGroupingState RoomGroupingInfo { get; }
        /// <summary>
        /// Room Id.
        /// </summary>
        public string Id { get; }
    }

    /// <summary>
    /// A room that may be reachable through several UDNs, each with its own discovery state, held
    /// in Udn.
    /// </summary>
    public class RoomState
    {
        public RoomState(string id,
                         string name,
                         string location,
                         string productImage,
                         string productHiresImage,
                         IDictionary<string, ERoomDiscoveryState> udn,
                         bool senderEnabled,
                         RoomGroupingState groupingState,
                         string modelName = "",
                         IInfoMetatext roomInfoMetatext = default,
                         IMediaMetadata roomMediaMetadata = null,
                         EStandby standby = default,
                         string transportState = null)
        {
            Id = id;
            Name = name;
            Location = location;
            ProductImage = productImage;
            ProductHiresImage = productHiresImage;
            // Udn is kept read-only; a ReadOnlyDictionary passed in is reused as is, otherwise it
            // is wrapped. A null udn is not allowed by the wrapper.
            Udn = udn is ReadOnlyDictionary<string, ERoomDiscoveryState>
                ? udn
                : new ReadOnlyDictionary<string, ERoomDiscoveryState>(udn);
            SenderEnabled = senderEnabled;
            GroupingState = groupingState;
            ModelName = modelName;
            RoomMediaMetadata = roomMediaMetadata;
            RoomInfoMetatext = roomInfoMetatext;
            Standby = standby;
            TransportState = transportState;
        }

        /// <summary>
        /// Not serialised, because it is always recomputed from Udn.
        /// </summary>
        [JsonIgnore]
        public ERoomDiscoveryState DiscoveryState => CalculateDiscoveryState();

        public string Id { get; }
        public string Name { get; }

        public string Location { get; }

        public string ProductImage { get; }

        public string ProductHiresImage { get; }

        public IDictionary<string, ERoomDiscoveryState> Udn { get; }

        public bool SenderEnabled { get; }

        public RoomGroupingState GroupingState { get; }

        public string ModelName { get; }

        /// <summary>Room level metadata.</summary>
        [JsonIgnore]
        public IMediaMetadata RoomMediaMetadata { get; }

        /// <summary>Room level InfoMetatext</summary>
        [JsonIgnore]
        public IInfoMetatext RoomInfoMetatext { get; }

        /// <summary>Room level standby state.</summary>
        [JsonIgnore]
        public EStandby Standby { get; }

        /// <summary>Room level transport state.</summary>
        [JsonIgnore]
        public string TransportState { get; }

        /// <summary>
        /// Merges the per-UDN states into one. For example, {Available, Available} gives Available,
        /// {Available, Discovered} gives PartiallyAvailable, and {Discovered, Searching} gives
        /// Discovered. An empty map gives Undiscovered.
        /// </summary>
        private ERoomDiscoveryState CalculateDiscoveryState()
        {
            ERoomDiscoveryState discoveryState = ERoomDiscoveryState.Undiscovered;

            if (Udn.Count > 0)
            {
                // Trivial: if only 1 value, then return it.
                if (Udn.Count == 1)
                {
                    // A single UDN passes its state straight through, even one that the checks
                    // below would not produce.
                    discoveryState = Udn.Values.ElementAt(0);
                }
                // Priority: Available
                else if (Udn.Values.All(v => v == ERoomDiscoveryState.Available))
                {
                    discoveryState = ERoomDiscoveryState.Available;
                }
                // Secondary priority: PartiallyAvailable
                else if (Udn.Values.Any(v => v == ERoomDiscoveryState.Available))
                {
                    discoveryState = ERoomDiscoveryState.PartiallyAvailable;
                }
                // Falls back to Discovered
                else if (Udn.Values.Any(v => v == ERoomDiscoveryState.Discovered))
                {
                    discoveryState = ERoomDiscoveryState.Discovered;
                }
                // Falls back to Searching (a state we *should never reach* but is here for completeness)
                else if (Udn.Values.Any(v => v == ERoomDiscoveryState.Searching))
                {
                    // A mix with none of Available, Discovered or Searching keeps Undiscovered.
                    discoveryState = ERoomDiscoveryState.Searching;
                }
            }

            return discoveryState;
        }
    }
}
