/*
 * Backs a system info page for one device, chosen by the SystemUdn parameter rather than by the
 * current room. On initialisation it fills the bindable properties from the live configurable
 * device when the device manager knows that UDN. Otherwise it uses the cached room state, with
 * placeholders for fields the cache lacks. Factory reset is gated: the acknowledge command counts
 * down from five, and the reset command can run only once the count reaches zero. The reset then
 * runs on the device, the view navigates to the rooms page, and the outcome is reported through
 * notifications.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using Core.Common.Notifications;
using bravarex.Core.Configuration.DeviceConfiguration;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceConfiguration.ConfigurationValues;

namespace bravarex.Core.House.ViewModels.RoomInfo;

public class RoomSystemInfoViewModel : BravarexViewModelBase<RoomSystemInfoViewModelParams>, IRoomSystemInfoViewModel
{
    /// <summary>
    /// Number of acknowledge presses required before CommandFactoryReset can execute.
    /// </summary>
    internal const int kNumberOfFactoryResetAcknowledges = 5;

    private readonly IWatchableThread watchableThread;
    private readonly IConfigurableDeviceManager deviceManager;
    private string udn;

    /// <summary>
    /// Both dependencies may be passed in directly; a null argument falls back to the MvvmCross IoC
    /// container.
    /// </summary>
    public RoomSystemInfoViewModel(IConfigurableDeviceManager deviceManager = null, IWatchableThread thread = null)
    {
        this.deviceManager = deviceManager ?? Mvx.IoCProvider.Resolve<IConfigurableDeviceManager>();
        this.watchableThread = thread ?? Mvx.IoCProvider.Resolve<IWatchableThread>();

        this.CommandCloseRoomActions = new MvxCommand(() => NavigationService.ClearOpenActions(SourceHandler));
        remainingFactoryResetAcknowledgements = kNumberOfFactoryResetAcknowledges;
        PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("RoomActions.SystemInfo", "System Info");

        // Example: the count starts at 5 and each acknowledge press lowers it by one. After the
        // fifth press the reset can run, while acknowledging no longer can.
        CommandFactoryReset = new MvxCommand(DoFactoryResetDevice, () => RemainingFactoryResetAcknowledges == 0);
        CommandAcknowledgeFactoryReset = new MvxCommand(() => RemainingFactoryResetAcknowledges--,
            () => RemainingFactoryResetAcknowledges > 0);
    }

    #region Bindable Properties

    public string RoomName
    {
        get => roomName;
        set => SetProperty(ref roomName, value, nameof(RoomName));
    }

    public string ModelName
    {
        get => modelName;
        set => SetProperty(ref modelName, value, nameof(ModelName));
    }

    public string ProductImageUri
    {
        get => productImageUri;
        set => SetProperty(ref productImageUri, value, nameof(ProductImageUri));
    }

    public string MacAddress
    {
        get => macAddress;
        set => SetProperty(ref macAddress, value, nameof(MacAddress));
    }

    public string ProductId
    {
        get => productId;
        set => SetProperty(ref productId, value, nameof(ProductId));
    }

    public string DavaarVersion
    {
        get => davaarVersion;
        set => SetProperty(ref davaarVersion, value, nameof(DavaarVersion));
    }

    public bool IsUsingHighresImage
    {
        get => isUsingHighresImage;
        set => SetProperty(ref isUsingHighresImage, value, nameof(IsUsingHighresImage));
    }

    public int RemainingFactoryResetAcknowledges
    {
        get => remainingFactoryResetAcknowledgements;
        private set => SetProperty(ref remainingFactoryResetAcknowledgements, value, nameof(RemainingFactoryResetAcknowledges));
    }

    public string CurrentRoomUdn
    {
        get => udn;
        private set => SetProperty(ref udn, value, nameof(CurrentRoomUdn));
    }

    #endregion

    #region Commands

    public IMvxCommand CommandCloseRoomActions { get; }
    public IMvxCommand CommandFactoryReset { get; }
    public IMvxCommand CommandAcknowledgeFactoryReset { get; }

    #endregion

    #region Command Implementations

    /// <summary>
    /// Resets the device of the room the page shows, which need not be the current room.
    /// </summary>
    private void DoFactoryResetDevice()
    {
        // The UDN is stored first so that bindings see which device the reset targets, even when
        // the checks below stop it.
        CurrentRoomUdn = Parameters.SystemUdn;

        // With no room there is nothing to reset, so the user only sees the failure notice.
        if (string.IsNullOrEmpty(CurrentRoomUdn))
        {
            ShowResetFailureNotification();

            return;
        }

        // A UDN unknown to the device manager gets the same failure notice as an empty one.
        IConfigurableDevice device = deviceManager.GetDeviceByUdn(CurrentRoomUdn);

        if (device == null)
        {
            ShowResetFailureNotification();

            return; 
        }

        // The success notice is shown from the continuation, after the reset task completes; the
        // navigation below does not wait for it.
        device.ResetToFactoryDefaultSettings().ContinueWith(_ => ShowResetSuccessNotification());

        NavigationService.NavigateRoot("Rooms");
    }

    /// <summary>
    /// Resolves the notification manager on each call and shows an error-priority notice; the
    /// success variant below differs only in its text and priority.
    /// </summary>
    private void ShowResetFailureNotification()
    {
        global::Core.Common.Notifications.INotificationManager notificationManager =
            Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();
        NotificationBuilder builder = new(this, textProvider.Text("DeviceSetup.FactoryReset.Failure",
                "Failed to reset device to factory defaults."), () => store, ENotificationPriority.Error, ENotificationOptions.None);
        INotification notification = builder.Build();
        notificationManager.ShowNotification(notification);
    }

    private void ShowResetSuccessNotification()
    {
        global::Core.Common.Notifications.INotificationManager notificationManager =
            Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();
        NotificationBuilder builder = new(this, textProvider.Text("DeviceSetup.FactoryReset.Success",
                "Device reset to factory defaults. Please wait for it to reboot."), () => store, ENotificationPriority.Info, ENotificationOptions.None);
        INotification notification = builder.Build();
        notificationManager.ShowNotification(notification);
    }

    #endregion

    #region Base Implementations


    public override void OnInitialized()
    {
        // A device known to the device manager is preferred, since it supplies the MAC address and
        // software version that the room cache lacks.
        IConfigurableDevice? device = deviceManager.GetDeviceByUdn(Parameters.SystemUdn);

        if (device is not null)
        {
            PopulateWithDetailsFromConfigurableDevice(device);
        }
        else
        {
            TryPopulateWithDetailsFromRoomState(Parameters.SystemUdn);
        }
    }

    private void PopulateWithDetailsFromConfigurableDevice(IConfigurableDevice device)
    {
        if (device is not null)
        {
            // Property updates go through the watchable thread's scheduler here, while the
            // room-cache path sets them directly on the calling thread.
            watchableThread.Schedule(() =>
            {
                RoomName = device.RoomName.CurrentValue.Value;
                MacAddress = device.MacAddress;
                ModelName = device.ProductInformation.Value.Model;
                ProductId = device.ProductId;
                DavaarVersion = device.ProductInformation.Value.SoftwareVersion;
                SetProductImage(device.ProductInformation.Value.ProductImage, device.ProductInformation.Value.ProductHiresImage);
            });
        }
    }

    private void TryPopulateWithDetailsFromRoomState(string roomUdn)
    {
        // When the UDN is missing from the cache, every property keeps its default, so the page
        // shows empty values.
        if (store.GetState().House.RoomCache.TryGetValue(roomUdn, out var roomState))
        {
            RoomName = roomState.Name;
            ModelName = roomState.ModelName;
            ProductId = roomState.Id;
            // The cache has no MAC address or software version, so fixed "N/A" placeholders fill
            // those fields.
            MacAddress = "N/A";
            DavaarVersion = "N/A";
            SetProductImage(roomState.ProductImage, roomState.ProductHiresImage);
        }
    }

    /// <summary>
    /// Prefers the high-resolution image: a null or empty hiResUri selects imageUri and clears
    /// IsUsingHighresImage, while any other value selects hiResUri and sets the flag.
    /// </summary>
    private void SetProductImage(string imageUri, string hiResUri)
    {
        if (string.IsNullOrEmpty(hiResUri))
        {
            ProductImageUri = imageUri;
            IsUsingHighresImage = false;
        }
        else
        {
            ProductImageUri = hiResUri;
            IsUsingHighresImage = true;
        }
    }

    #endregion

    /// <summary>
    /// Backing fields for the bindable properties. remainingFactoryResetAcknowledgements is seeded
    /// in the constructor and otherwise changed only through RemainingFactoryResetAcknowledges.
    /// </summary>
    private string roomName;
    private string productId;
    private string modelName;
    private string macAddress;
    private string davaarVersion;
    private string productImageUri;
    private bool isUsingHighresImage;
    private int remainingFactoryResetAcknowledgements;
}
