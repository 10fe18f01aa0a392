/*
 * Keeps a watchable list of the account's associated devices, read over HTTP from the devices
 * service. Each login status change stores the bearer token under the lock, or null when logged
 * out, and calls CheckNow. A text socket message whose parsed type is the associations-changed one
 * also calls CheckNow. CheckNow takes a snapshot of the token and starts Fetch without awaiting
 * it. Fetch builds a new service client, wraps each returned device so it can later unlink itself,
 * and posts the list to the watchable thread, where it is applied only if the same token is still
 * held.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DataObjects;
using CyreTro.Os.JalleNex.Services;
using CyreTro.Os.JalleNex.Socket;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    // The devices associated with the logged-in account: fetched from the devices service at login, on
    // CheckNow and whenever the account socket says the associations changed; empty while logged out.
    public class AssociatedDevicesSocketListener : IAssociatedDevicesListener, IDisposable
    {
        private const string kApiBaseAddress = "https://api.vendor.example";
        private const string kAssociationsChangedMessage = "associated-devices-changed";
        /// <summary>
        /// Guards bearerToken, which the status watcher writes and both CheckNow and the scheduled
        /// update read.
        /// </summary>
        private readonly object lockObj = new object();
        private readonly IWatchableThread thread;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IJalleNexAuthentication authentication;
        private readonly ILog log;
        private readonly Watchable<IEnumerable<IAssociatedDevice>> devices;
        private readonly IDisposable statusWatcher;
        private readonly IDisposable messageSubscription;
        private string bearerToken;

        public AssociatedDevicesSocketListener(IWatchableThread thread, IHttpClientFactory httpClientFactory, IJalleNexAuthentication authentication,
            ISocketMessageFactory messageFactory, IObservable<WebSocketMessage> receivedMessages, ILog log)
        {
            this.thread = thread;
            this.httpClientFactory = httpClientFactory;
            this.authentication = authentication;
            this.log = log;
            // Starts empty, so watchers see an empty list until the first fetch is applied.
            this.devices = new Watchable<IEnumerable<IAssociatedDevice>>(thread, "AssociatedDevices", new IAssociatedDevice[0]);
            // A logout stores null here, so the next Fetch skips the request and publishes an
            // empty list.
            this.statusWatcher = authentication.Status.CreateWatcher(status =>
            {
                lock (this.lockObj)
                {
                    this.bearerToken = status.IsLoggedIn ? status.BearerToken : null;
                }
                this.CheckNow();
            });
            this.messageSubscription = receivedMessages.Subscribe(message =>
            {
                // Binary frames and messages the factory returns null for are ignored; only the
                // associations-changed type starts a fetch.
                if (message.MessageType == EWebSocketMessageType.Text &&
                    messageFactory.Create(Encoding.UTF8.GetString(message.Message))?.Type == kAssociationsChangedMessage)
                {
                    this.CheckNow();
                }
            });
        }

        public IWatchable<IEnumerable<IAssociatedDevice>> Devices => this.devices;

        public void CheckNow()
        {
            string token;
            lock (this.lockObj)
            {
                token = this.bearerToken;
            }
            // The task is discarded; Fetch logs its own request failures instead of passing them
            // back.
            _ = this.Fetch(token);
        }

        private async Task Fetch(string token)
        {
            // With a null token this empty list is what gets published, which is how logging out
            // clears Devices.
            IEnumerable<IAssociatedDevice> list = new IAssociatedDevice[0];
            if (token != null)
            {
                try
                {
                    var service = new DevicesService(new ServiceConfiguration(this.httpClientFactory.CreateClient(), token, kApiBaseAddress));
                    // Each item keeps this service, and with it this token, for its later
                    // Disassociate; ToList runs the projection once, here.
                    list = (await service.GetAsync()).Select(d => new AssociatedDeviceItem(d, service)).ToList();
                }
                catch (InvalidTokenException)
                {
                    // Nothing is published on a refused token, so the current list stays while
                    // authentication is asked for a new token.
                    this.log.With("AssociatedDevicesSocketListener", "Fetch").Write("token refused: renewing token");
                    this.authentication.TryRenewToken();
                    return;
                }
                catch (Exception e)
                {
                    // Any other failure also keeps the current list; no retry is made here, so the
                    // next fetch waits for a status change, a socket message or a CheckNow call.
                    this.log.With("AssociatedDevicesSocketListener", "Fetch").Write("failed: " + e.Message);
                    return;
                }
            }
            // The update runs on the watchable thread; the comparison reads bearerToken under the
            // lock because the status watcher may have replaced it during the request.
            this.thread.Schedule(() =>
            {
                lock (this.lockObj)
                {
                    // A fetch made with a token that has since gone is dropped.
                    if (this.bearerToken == token)
                    {
                        this.devices.Update(list);
                    }
                }
            });
        }

        /// <summary>
        /// The status watcher and the socket subscription, the two triggers for CheckNow, are
        /// disposed before the watchable they feed.
        /// </summary>
        public void Dispose()
        {
            this.statusWatcher.Dispose();
            this.messageSubscription.Dispose();
            this.devices.Dispose();
        }

        // The calls the listener makes to the devices service, [dev] endpoints of IDevices.
        private class DevicesService : ServiceBase
        {
            public DevicesService(ServiceConfiguration configuration) : base(configuration)
            {
            }

            public async Task<ObservableCollection<AssociatedDevice>> GetAsync()
            {
                // BaseUrl comes from the ServiceConfiguration built in Fetch, so it is
                // kApiBaseAddress here.
                var response = await this.ConfigureHttpClient().GetAsync(this.configuration.BaseUrl + "/devices");
                return JsonConvert.DeserializeObject<ObservableCollection<AssociatedDevice>>(await Read(response, "GetAsync"));
            }

            public async Task DeleteDevicesAsync(Category2 category, string serialNumber)
            {
                // The category is sent in lower case and the serial number URL-escaped, e.g.
                // category User with serial "A B" gives the path /devices/user/A%20B.
                var response = await this.ConfigureHttpClient().DeleteAsync($"{this.configuration.BaseUrl}/devices/{category.ToString().ToLowerInvariant()}/{Uri.EscapeDataString(serialNumber)}");
                await Read(response, "DeleteDevicesAsync");
            }

            /// <summary>
            /// Reads the body before checking the status; 401 and 403 become InvalidTokenException,
            /// which Fetch turns into a token renewal, and any other failure status becomes
            /// EndpointException.
            /// </summary>
            private static async Task<string> Read(HttpResponseMessage response, string call)
            {
                var body = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new InvalidTokenException();
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new EndpointException("DevicesService: " + call + " failed.", response);
                }
                return body;
            }
        }

        /// <summary>
        /// Adapts one service record to IAssociatedDevice; Disassociate deletes it through the same
        /// service it was fetched with.
        /// </summary>
        private class AssociatedDeviceItem : IAssociatedDevice
        {
            private readonly AssociatedDevice device;
            private readonly DevicesService service;

            public AssociatedDeviceItem(AssociatedDevice device, DevicesService service)
            {
                this.device = device;
                this.service = service;
            }

            public string Id => this.device.Id;
            public string SerialNumber => this.device.SerialNumber;
            public string Name => this.device.Name;
            public string ModelName => this.device.Model;
            // The devices service does not send the maker.
            public string ManufacturerName => null;
            /// <summary>
            /// Taken from the device's links by relation; null when there are no links or no link
            /// with that relation.
            /// </summary>
            public string ProductImageUri => this.Link("image");
            public string DeviceType => this.device.Category?.ToString();

            /// <summary>
            /// The delete is always sent with category User, whatever the device's own Category is.
            /// </summary>
            public Task Disassociate() => this.service.DeleteDevicesAsync(Category2.User, this.device.SerialNumber);

            private string Link(string relation) => this.device.Links?.FirstOrDefault(l => l.Rel == relation)?.Href;
        }
    }
}
