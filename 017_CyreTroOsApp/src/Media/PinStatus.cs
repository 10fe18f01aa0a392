namespace CyreTro.Os.App
{
    /// <summary>A room's pins together with the device and account limits they were read under.</summary>
    public class PinStatus
    {
        public PinStatus(string aRoomId, IWatchableSnapshot<IMediaPreset> aPins, uint aDevicePinMax, uint aAccountPinMax)
        {
            RoomId = aRoomId;
            ThePins = aPins;
            DevicePinMax = aDevicePinMax;
            AccountPinMax = aAccountPinMax;
        }

        public string RoomId { get; }
        public IWatchableSnapshot<IMediaPreset> ThePins { get; }
        public uint DevicePinMax { get; }
        public uint AccountPinMax { get; }
    }

    public class AccountPinStatus
    {
        public AccountPinStatus(bool aAccountPinsEnabled, bool aCloudConnected)
        {
            AccountPinsEnabled = aAccountPinsEnabled;
            CloudConnected = aCloudConnected;
        }

        public bool AccountPinsEnabled { get; }
        public bool CloudConnected { get; }
    }

    /// <summary>The content a browse section shows, from which the view picks its cell layout.</summary>
    public enum EEndpointSectionContentType
    {
        Album,
        Artist,
        Playlist,
        Track,
        TrackSlim,
        Mood,
        Genre,
        Letter
    }
}
