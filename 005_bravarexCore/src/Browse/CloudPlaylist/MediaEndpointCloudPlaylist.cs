using CyreTro.MediaEndpoint.Support;
using bravarex.Core.Settings;
using CyreTro.CloudPlaylist.MediaEndpoint;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using System.Net.Http.Headers;
using CyreTro.CloudPlaylist.Sessions;
using MvvmCross;
using meldaTo;

namespace bravarex.Core.Browse.CloudPlaylist
{
    /// <summary>
    /// Factory for creating and managing the Cloud Playlist Media Endpoint.
    /// </summary>
    public class MediaEndpointCloudPlaylist : CyreTro.Os.App.IDisposableService
    {
        private const string kPlaylistsTab = "Tab.Playlists";
        public const string kCloudPlaylistsId = "api.vendor.example";
        public const string kServiceId = kCloudPlaylistsId;
        public const string kServiceNameKey = "CloudPlaylists";
        private readonly CloudPlaylistAccessToken cloudPlaylistAccessToken;

        private IProxyMediaEndpoint? mediaEndpoint;
        private Action<IProxyMediaEndpoint> onRemoved;

        /// <summary>
        /// Gets the unique Service ID for this MediaEndpoint service.
        /// </summary>
        public string ServiceId => kServiceId;

        /// <summary>
        /// Creates and configures an instance of the <see cref="MediaEndpointCloudPlaylist"/> class.
        /// </summary>
        /// <param name="watchableThread"> An IWatchableThread instance used to manage the life cycle of the Cloud Playlist Media Endpoint. </param>
        /// <param name="httpClientFactory"> Factory for the HttpClient that is used for cloud playlist requests. The created client is given the necessary authorization header. </param>
        /// <param name="log"> ILog object for logging useful information on network requests. </param>
        /// <param name="cloudPlaylistAccessToken"> Cloud Playlist access token that holds the necessary information to communicate with the Cloud Playlist services. </param>
        /// <param name="onAdded"> Callback for when the created Media Endpoint is added. </param>
        /// <param name="onRemoved"> Callback for when the created Media Endpoint is removed. </param>
        public MediaEndpointCloudPlaylist(
            IWatchableThread watchableThread,
            IHttpClientFactory httpClientFactory,
            ILog log,
            CloudPlaylistAccessToken cloudPlaylistAccessToken,
            Action<IProxyMediaEndpoint> onAdded,
            Action<IProxyMediaEndpoint> onRemoved)
        {

            // Resolve reads the MvvmCross container, so ILocalisedTextProvider must be registered
            // before this constructor runs.
            ILocalisedTextProvider textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

            this.cloudPlaylistAccessToken = cloudPlaylistAccessToken;
            HttpClient httpClient = httpClientFactory.CreateClient();
            // The bearer header is set once from the token given here and is reused for every
            // request made through restApi. Nothing in this class updates it afterwards.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", cloudPlaylistAccessToken.AccessToken);

            Action<IProxyMediaEndpoint> ready = addedEndpoint =>
            {
                // This is the only place mediaEndpoint is set, and it happens only when the
                // factory reports the endpoint ready. Until then, Dispose does nothing and
                // onRemoved is never called.
                mediaEndpoint = addedEndpoint;
                onAdded(addedEndpoint);
            };

            Action<Exception> error = (error) => { throw error; };

            // The locale argument is ignored. The title always comes from textProvider under
            // kPlaylistsTab, with "Playlists" passed as the second argument.
            ILocalisation DefaultLocalisation(string[] locale)
            {
                return new Localisation(textProvider.Text(kPlaylistsTab, "Playlists"));
            }

            // The base URI is always the production default from CloudPlaylistSessionOptions.
            IRestApi restApi = new RestApi(CloudPlaylistSessionOptions.kProductionDefaultBaseUri, log, kServiceNameKey, httpClient);
            CloudPlaylistSessionOptions cloudPlaylistSessionOptions = new CloudPlaylistSessionOptions();
            
            // Use our own tag manager since we're providing our own container IDs anyway for NameValuePair stuff.
            TagManager tagManager = new TagManager();
            
            CloudPlaylistMediaEndpointFactory factory = new CloudPlaylistMediaEndpointFactory(cloudPlaylistAccessToken, tagManager, watchableThread, DefaultLocalisation, log, restApi, cloudPlaylistSessionOptions);

            factory.Create(System.Threading.CancellationToken.None, ready, error);
            this.onRemoved = onRemoved;
        }

        /// <summary>
        /// Ensures memory assigned to object is properly released when object is no longer required.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes and disposes the media endpoint when disposing.
        /// </summary>
        /// <param name="disposing">Override value used to forcefully dispose of objects. </param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose does nothing if the endpoint never became ready. After the first call the
            // field is null, so repeated calls also do nothing.
            if (disposing && this.mediaEndpoint != null)
            {
                // onRemoved runs before the endpoint is disposed, so the callback still receives a
                // live endpoint.
                onRemoved(this.mediaEndpoint);
                this.mediaEndpoint.Dispose();
                this.mediaEndpoint = null;
            }
        }
    }
}
