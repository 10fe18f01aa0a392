/*
 * Watches network connectivity. It maps platform NetworkAccess values and connection profiles to
 * ENetworkConnectivityStatus flags, dispatches the result to the store, and shows a notification
 * for some states. The constructor subscribes to connectivity changes and skips consecutive
 * duplicates. CheckStartupConnectivity runs the same handler once on the current platform values
 * and leaves out the "online" notification. Dispose ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Core.Common.Notifications;
using Core.Common.Redux;
using bravarex.Core.Ncsi.Store;
using Microsoft.Maui.Networking;
using MvvmCross;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Ncsi;

public class NcsiManager : IDisposable
{
    private readonly IStore<AppState> store;
    private readonly INotificationManager notificationManager;
    private readonly ILocalisedTextProvider textProvider;
    private readonly meldaTo.ILog logger;
    private readonly IDisposable statusSubscription;

    /// <summary>
    /// Any dependency that is not passed in is resolved from the Mvx IoC container, so that
    /// container must already be set up.
    /// </summary>
    public NcsiManager (
        IStore<AppState> store,
        IObservable<System.Reactive.EventPattern<ConnectivityChangedEventArgs>> networkChanged,
        INotificationManager? notificationManager = null,
        ILocalisedTextProvider? textProvider = null,
        meldaTo.ILog? logger = null)
    {
        this.store = store;
        this.notificationManager = notificationManager ?? Mvx.IoCProvider.Resolve<INotificationManager>();
        this.textProvider = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
        this.logger = logger ?? Mvx.IoCProvider.Resolve<meldaTo.ILog>();
        // Events equal to the previous one under their default equality are skipped before the
        // handler runs.
        statusSubscription = networkChanged
            .DistinctUntilChanged()
            .Subscribe(pattern => ConnectivityChangedHandler(pattern.EventArgs.NetworkAccess, pattern.EventArgs.ConnectionProfiles));
    }


    /// <summary>
    /// Null arguments are replaced by the current values from the platform Connectivity API.
    /// </summary>
    public void CheckStartupConnectivity (NetworkAccess? networkAccess = null, IEnumerable<ConnectionProfile>? profiles = null)
    {
        ConnectivityChangedHandler (networkAccess ?? Connectivity.NetworkAccess, profiles ?? Connectivity.ConnectionProfiles, true);
    }

    private void ConnectivityChangedHandler (NetworkAccess networkAccess, IEnumerable<ConnectionProfile> connectionProfiles, bool initialCheck = false)
    {
        string message = string.Empty;
        var priority = ENotificationPriority.Info;
        var duration = ENotificationDuration.Default;
        var notify = false;
        // The status starts at NoNetwork, and flags are ORed on as conditions match.
        var status = ENetworkConnectivityStatus.NoNetwork;

        // Only Ethernet or WiFi profiles count as a local network; a device with only cellular
        // profiles takes the else branch and is reported as NoNetwork.
        if (connectionProfiles.Any (profile => profile == ConnectionProfile.Ethernet || profile == ConnectionProfile.WiFi))
        {
            status |= ENetworkConnectivityStatus.LocalNetworkConnectionActive;

            // Local is tested first, then Internet, then Unknown, and the first test that passes
            // decides the notification.
            if (networkAccess.HasFlag (NetworkAccess.Local))
            {
                status |= ENetworkConnectivityStatus.LocalNetworkAccessOnly;

                notify = true;
                message = textProvider.Text ("Connection.Network.Local", "Connected to local network only - no internet");
                priority = ENotificationPriority.Warning;
            }
            else if (networkAccess.HasFlag (NetworkAccess.Internet))
            {
                status |= ENetworkConnectivityStatus.InternetAccess;

                // At startup, internet access is recorded silently; later changes to internet
                // access raise an Info notification.
                if (!initialCheck)
                {
                    notify = true;
                    message = textProvider.Text("Connection.Network.Online", "Connected to the local network and internet");
                    priority = ENotificationPriority.Info;
                    duration = ENotificationDuration.Default;
                }
            }
            else if (networkAccess.HasFlag (NetworkAccess.Unknown))
            {
                status |= ENetworkConnectivityStatus.Unknown;

                notify = true;
                message = textProvider.Text("Connection.Network.Unknown", "Potential network connectivity issues");
                priority = ENotificationPriority.Warning;
                duration = ENotificationDuration.Default;

                logger.Write ("Network access state unknown");
            }
        }
        else
        {
            // This replaces the status outright and uses Error priority with an extended duration.
            status = ENetworkConnectivityStatus.NoNetwork;

            notify = true;
            message = textProvider.Text ("Connection.Network.Unavailable", "No local network connection found");
            priority = ENotificationPriority.Error;
            duration = ENotificationDuration.Extended;
        }

        // The status is dispatched on every call, before any notification. When none of the access
        // tests pass, it holds only LocalNetworkConnectionActive and no notification is shown.
        store.Dispatch (new NcsiSetConnectionState (status));

        if (notify)
        {
            ShowNetworkStateNotification (message, duration, priority);
        }
    }

    private void ShowNetworkStateNotification (string text, ENotificationDuration duration, ENotificationPriority priority)
    {
        // The notification is built with this manager, the text, duration and priority, a store
        // accessor, and no options.
        INotification notification = new NotificationBuilder (this, text, duration, () => store, priority, ENotificationOptions.None).Build();
        notificationManager.ShowNotification (notification);
    }

    #region IDisposable implementation

    public void Dispose ()
    {
        // Only the subscription is released; the injected dependencies are left untouched.
        statusSubscription?.Dispose();

        GC.SuppressFinalize (this);
    }

    #endregion
}
