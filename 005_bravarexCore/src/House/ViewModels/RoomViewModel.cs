/*
 * Keeps one room's display state in step with a Redux store of AppState for an MvvmCross view. The
 * constructor subscribes to the store and projects each state into a RoomInfo snapshot for RoomId.
 * Repeated snapshots are dropped, and each new one goes to OnRoomStateChanged, which copies its
 * values into notifying properties and then derives the now-playing title, subtitle and artwork in
 * UpdateCurrentlyPlayingInfo. Two commands work the other way: one dispatches a standby change to
 * the store and shows a notification, the other navigates to the room actions page. Disposing the
 * instance ends the store subscription, after which the properties stop updating.
 */
namespace bravarex.Core.House.ViewModels;

using global::Core.Common.Notifications;
using global::MvvmCross;
using global::MvvmCross.Commands;
using global::MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using Redux;

using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.ValueConverters;
using bravarex.Core.ValueConverters.House;
using bravarex.Core.ValueConverters.MediaMetadata;

public class RoomViewModel : MvxViewModel, IGroupingInfoViewModel, INotifyPropertyChanged, IRoomViewModel, IDisposable
{
    private readonly ITagManager tagManager;
    /// <summary>
    /// Holds the only link to the store stream; it must be disposed through Dispose, or the store
    /// keeps calling OnRoomStateChanged on this instance.
    /// </summary>
    private readonly IDisposable storeSubscription;
    private readonly IBravarexViewModel parentViewModel;
    private readonly ILocalisedTextProvider textProvider;
    private readonly INotificationManager notificationManager;

    public RoomViewModel(string roomId, IStore<AppState> store, ITagManager tagManager, IBravarexViewModel parentVm,
        ILocalisedTextProvider textProvider, INotificationManager notificationManager)
    {
        this.RoomId = roomId;
        this.tagManager = tagManager;
        this.parentViewModel = parentVm;
        this.textProvider = textProvider;
        this.notificationManager = notificationManager;

        // DistinctUntilChanged compares RoomInfo values with the struct's default field-by-field
        // equality, so a store update that leaves this room's state, listener count, selected room
        // and grouping state equal produces no property work.
        this.storeSubscription = store
            .Select(state => RoomInfo.FromAppState(this.RoomId, state))
            .DistinctUntilChanged()
            .Subscribe(this.OnRoomStateChanged);

        this.CommandToggleStandby = new MvxCommand(() =>
        {
            // The new state is the opposite of the current one: with Standby at eOn, intoStandby
            // is false and the room is brought out of standby; with any other value it is put into
            // standby.
            var intoStandby = this.standby != EStandby.eOn;
            store.Dispatch(new HouseSetRoomStandby(this.RoomId, intoStandby));
            // The localised text, with its fallback, takes the room's current display name in
            // place of {0}, as read from the roomName field at the moment the command runs.
            var message = string.Format(intoStandby
                ? this.textProvider.Text("Room.Standby.NamedDevice.IntoStandby", "Putting {0} into standby")
                : this.textProvider.Text("Room.Standby.NamedDevice.OutOfStandby", "Bringing {0} out of standby"), this.roomName);

            var builder = new NotificationBuilder(this, message, ENotificationDuration.Short, () => store,
                ENotificationPriority.Info);
            this.notificationManager.ShowNotification(builder.Build());
        });

        this.ComandShowRoomActions = new MvxCommand(() =>
        {
            // The navigation service is resolved on each run, not kept from the constructor; for
            // RoomId "abc" the target built here is "room-actions?room-id=abc".
            Mvx.IoCProvider.Resolve<INavigationService>()
                .NavigateInto(this.parentViewModel.SourceHandler, $"{"room-actions"}?{"room-id"}={this.RoomId}");
        });
    }

    public IMvxCommand CommandToggleStandby { get; set; }
    public IMvxCommand ComandShowRoomActions { get; set; }

    public string RoomId { get; }

    public string RoomName
    {
        get => this.roomName;
        private set => this.SetProperty(ref this.roomName, value);
    }

    public string ModelName
    {
        get => this.modelName;
        private set => this.SetProperty(ref this.modelName, value);
    }

    public string ProductModelName
    {
        get => this.productModelName;
        private set => this.SetProperty(ref this.productModelName, value);
    }
    public string ProductImageUri
    {
        get => this.productImageUri;
        private set => this.SetProperty(ref this.productImageUri, value);
    }
    public IMediaMetadata RoomMediaMetadata
    {
        get => this.roomMediaMetadata;
        private set => this.SetProperty(ref this.roomMediaMetadata, value);
    }

    public IInfoMetatext RoomInfoMetatext
    {
        get => this.roomInfoMetatext;
        private set => this.SetProperty(ref this.roomInfoMetatext, value);
    }

    public EStandby Standby
    {
        get => this.standby;
        private set => this.SetProperty(ref this.standby, value);
    }

    public string RoomTransportState
    {
        get => this.transportState;
        private set => this.SetProperty(ref this.transportState, value);
    }

    public bool IsUsingHighResImage { get; private set; }
    public bool IsSeries3 { get; private set; }
    /// <summary>
    /// The display name is re-announced whenever the listener count is set, so bindings on RoomName
    /// read it again after this value changes.
    /// </summary>
    public uint NumberOfListeners
    {
        get => this.numberOfListeners;
        private set
        {
            this.SetProperty(ref this.numberOfListeners, value);
            this.RaisePropertyChanged(nameof(RoomName));
        }
    }

    public bool Available
    {
        get => this.isAvailable;
        private set => this.SetProperty(ref this.isAvailable, value);
    }
    public bool IsSelected
    {
        get => this.isSelected;
        private set => this.SetProperty(ref this.isSelected, value);
    }

    /// <summary>
    /// Like NumberOfListeners, setting this also raises a change for RoomName so the shown name is
    /// refreshed.
    /// </summary>
    public bool IsGroupMaster
    {
        get => this.isGroupMaster;
        private set
        {
            this.SetProperty(ref this.isGroupMaster, value);
            this.RaisePropertyChanged(nameof(RoomName));
        }
    }
    public bool IsStaticZone
    {
        get => this.isStaticZone;
        set => this.SetProperty(ref this.isStaticZone, value);
    }

    public bool IsZoneOfGroupedStream
    {
        get => this.isStaticZoneOfGroupedStream;
        private set => this.SetProperty(ref this.isStaticZoneOfGroupedStream, value);
    }

    /// <summary>
    /// Setting the stream flag likewise raises a change for RoomName.
    /// </summary>
    public bool IsStream
    {
        get => this.isStream;
        private set
        {
            this.SetProperty(ref this.isStream, value);
            this.RaisePropertyChanged(nameof(RoomName));
        }
    }

    public bool IsGroupedStream
    {
        get => this.isGroupedStream;
        private set => this.SetProperty(ref this.isGroupedStream, value);
    }

    public string SenderRoomId
    {
        get => this.senderRoomId;
        private set => this.SetProperty(ref this.senderRoomId, value);
    }

    public string CurrentlyPlayingTitleText
    {
        get => this.currentlyPlayingTitleText;
        private set => this.SetProperty(ref this.currentlyPlayingTitleText, value);
    }
    public string CurrentlyPlayingSubtitleText
    {
        get => this.currentlyPlayingSubtitleText;
        private set => this.SetProperty(ref this.currentlyPlayingSubtitleText, value);
    }

    public bool ShouldHideCurrentlyPlayingSubtitle
    {
        get => this.shouldShowCurrentlyPlayingSubtitle;
        private set => this.SetProperty(ref this.shouldShowCurrentlyPlayingSubtitle, value);
    }
    public bool HasListeners
    {
        get => this.hasListeners;
        private set => this.SetProperty(ref this.hasListeners, value);
    }

    public string CurrentlyPlayingImageUrl
    {
        get => this.currentlyPlayingImageUrl;
        private set => this.SetProperty(ref this.currentlyPlayingImageUrl, value);
    }

    public bool ShowVisualiser
    {
        get => this.showVisualiser;
        private set => this.SetProperty(ref this.showVisualiser, value);
    }

    public bool RoomQueueEmpty
    {
        get => this.roomQueueEmpty;
        private set => this.SetProperty(ref this.roomQueueEmpty, value);
    }

    public override string ToString()
    {
        return "RoomViewModel::" + this.RoomId;
    }

    /// <summary>
    /// Runs for each distinct snapshot from the store subscription and maps it onto the bindable
    /// properties; the order of some steps matters, as noted below.
    /// </summary>
    private void OnRoomStateChanged(RoomInfo info)
    {
        try
        {
            // Selection is set before the null check, so it still tracks the store's current room
            // when this room is missing from the room cache.
            this.IsSelected = this.RoomId == info.SelectedRoomId;

            // With no cached room state, every other property keeps the value from the last
            // snapshot that had one.
            if (info.RoomState == null)
            {
                return;
            }

            this.Available = info.RoomState.DiscoveryState == ERoomDiscoveryState.Available;
            this.NumberOfListeners = info.ListenerCount;
            this.IsGroupMaster = info.RoomState.GroupingState?.IsGroupMaster ?? false;
            this.IsStream = info.RoomState.GroupingState?.IsStream ?? false;
            this.IsGroupedStream = info.RoomState.GroupingState?.IsGroupedStream ?? false;


            // An empty or missing product image falls back to the default product resource; a
            // high-resolution image, when present, replaces this value a few lines below.
            this.ProductImageUri = !string.IsNullOrEmpty(info.RoomState.ProductImage) ? info.RoomState.ProductImage : "res:Product.Default";
            this.IsUsingHighResImage = !string.IsNullOrEmpty(info.RoomState.ProductHiresImage);
            this.IsSeries3 = info.RoomState.ModelName == "Series 3";

            // For example, with ProductImage "a" and ProductHiresImage "b" the result is "b"; with
            // an empty hires value it stays "a", or the default resource if both are empty.
            this.ProductImageUri = this.IsUsingHighResImage
                ? info.RoomState.ProductHiresImage
                : this.ProductImageUri;

            this.SenderRoomId = info.RoomState.GroupingState?.SenderRoomId ?? string.Empty;
            this.IsStaticZone = info.RoomState.GroupingState?.IsStaticZone ?? false;
            this.IsZoneOfGroupedStream = info.RoomState.GroupingState?.IsZoneOfGroupedStream ?? false;

            // The name converter receives this instance, and the grouping and listener values it
            // may use are all assigned above, before this call.
            this.RoomName = RoomNameValueConverter.ConvertUnboxed(
                info.RoomState.Name,
                isMaster: true,
                this,
                this.textProvider);
            this.ModelName = info.RoomState.ModelName;
            this.RoomMediaMetadata = info.RoomState.RoomMediaMetadata;
            this.RoomInfoMetatext = info.RoomState.RoomInfoMetatext;
            
            this.Standby = info.RoomState.Standby;
            this.RoomTransportState = info.RoomState.TransportState;
            this.ShowVisualiser = info.RoomState.TransportState == "Playing";

            // The queue counts as empty when the metadata is null or has no entries.
            var mediaMetadataIsEmpty = info.RoomState.RoomMediaMetadata == null ||
                                       !info.RoomState.RoomMediaMetadata.Any();
            this.RoomQueueEmpty = mediaMetadataIsEmpty;


            // Must run after RoomMediaMetadata and RoomInfoMetatext are set, because it reads
            // those properties and not the snapshot.
            UpdateCurrentlyPlayingInfo();

            // This final value overrides the one set above: the visualiser shows only while
            // playing and when a title was found, which is known only after
            // UpdateCurrentlyPlayingInfo.
            this.ShowVisualiser = info.RoomState.TransportState == "Playing" &&
                                  !string.IsNullOrEmpty(this.CurrentlyPlayingTitleText);
            this.RaisePropertyChanged(nameof(RoomName));
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so it never reaches the subscription and
            // later store updates are still delivered.
            Mvx.IoCProvider.Resolve<ILog>().With(nameof(RoomViewModel), "OnRoomStateChanged::" + this.RoomId)
                .Write("Store subscription failed.", ex);
        }
    }

    /// <summary>
    /// Derives the title, subtitle and artwork from the current metadata properties; the subtitle
    /// tries the subtitle converter, then the second subtitle converter, then the info metatext
    /// title, keeping the first non-empty result.
    /// </summary>
    private void UpdateCurrentlyPlayingInfo()
    {
        this.CurrentlyPlayingTitleText =
            MediaMetadataTitleValueConverter.Convert(this.RoomMediaMetadata, this.tagManager);

        var subtitleText =
            MediaMetadataSubtitleValueConverter.Convert(this.RoomMediaMetadata, false, false, this.tagManager);
        if (string.IsNullOrEmpty(subtitleText))
        {
            subtitleText = MediaMetadataSubtitle2ValueConverter.Convert(this.RoomMediaMetadata, this.tagManager);
            if (string.IsNullOrEmpty(subtitleText))
            {
                subtitleText = InfoMetatextTitleValueConverter.Convert(this.RoomInfoMetatext, this.tagManager);
            }
        }

        // Another attempt with the second subtitle converter if every earlier source gave an empty
        // result.
        if (string.IsNullOrEmpty(subtitleText))
        {
            subtitleText =
                MediaMetadataSubtitle2ValueConverter.Convert(this.RoomMediaMetadata, this.tagManager);
        }

        this.CurrentlyPlayingSubtitleText = subtitleText;
        // Lets the view hide the subtitle row when no source produced any text.
        this.ShouldHideCurrentlyPlayingSubtitle = string.IsNullOrEmpty(subtitleText);

        var imageUrl = MediaMetadataArtworkValueConverter.Convert(this.RoomMediaMetadata,
            EDesiredArtworkQuality.Default, false, this.tagManager);
        // When the artwork converter gives only the default resource, the title tag's value is
        // tried as an input name that may map to an image; the default stays if the title is empty
        // or has no mapping.
        if (imageUrl == "res:Artwork.Default")
        {
            var resourceUri = this.RoomMediaMetadata?[this.tagManager.Audio.Title]?.Value;
            if (!string.IsNullOrEmpty(resourceUri))
            {
                var resource = InputTitleToImageValueConverter.ConvertUnboxed(resourceUri, false);
                if (!string.IsNullOrEmpty(resource))
                {
                    imageUrl = resource;
                }
            }
        }

        this.CurrentlyPlayingImageUrl = imageUrl;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed store subscription is released, and only when called from Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.storeSubscription.Dispose();
        }
    }

    /// <summary>
    /// Immutable snapshot of everything this view model reads from AppState for one room, used as
    /// the value that DistinctUntilChanged compares.
    /// </summary>
    private struct RoomInfo
    {
        private RoomInfo(RoomState state, uint listenerCount, string selectedRoomId, RoomGroupingState groupingState)
        {
            this.RoomState = state;
            this.ListenerCount = listenerCount;
            this.SelectedRoomId = selectedRoomId;
            this.GroupingState = groupingState;
        }

        public RoomState RoomState { get; }
        public uint ListenerCount { get; }
        public string SelectedRoomId { get; }
        public RoomGroupingState GroupingState { get; }

        public static RoomInfo FromAppState(string roomId, AppState state)
        {
            RoomState roomState = null;
            // TryGetValue leaves roomState null when the room is not cached, which
            // OnRoomStateChanged treats as no room data.
            state.House.RoomCache.TryGetValue(roomId, out roomState);
            // Counts only listeners whose grouping info exists and has IsStream false; for
            // listeners with IsStream false, IsStream true and no grouping info, the count is 1,
            // and a room with no listener entry gets 0.
            var listenerCount = (uint)(state.House.Listeners.ContainsKey(roomId)
                ? Math.Max(0, state.House.Listeners[roomId].Where(l => l.RoomGroupingInfo?.IsStream == false).Count())
                : 0);
            var selectedRoomId = state.House.CurrentRoom;
            // A missing room or missing grouping state gets a fresh RoomGroupingState, so the
            // snapshot always carries a grouping value.
            var groupingState = roomState?.GroupingState ?? new RoomGroupingState();
            return new RoomInfo(roomState, listenerCount, selectedRoomId, groupingState);
        }
    }

    private string roomName;
    private string modelName;
    private bool isSelected;
    private bool isGroupMaster;
    private bool isStream;
    private bool isGroupedStream;
    private bool isStaticZone;
    private bool isStaticZoneOfGroupedStream;
    private string senderRoomId;
    private bool isAvailable;
    private string productImageUri;
    private uint numberOfListeners;
    private IMediaMetadata roomMediaMetadata;
    private IInfoMetatext roomInfoMetatext;
    private EStandby standby;
    private string transportState;
    private string productModelName;
    private string currentlyPlayingTitleText;
    private string currentlyPlayingSubtitleText;
    private bool shouldShowCurrentlyPlayingSubtitle;
    private bool hasListeners;
    private string currentlyPlayingImageUrl;
    private bool showVisualiser;
    private bool roomQueueEmpty;
}
