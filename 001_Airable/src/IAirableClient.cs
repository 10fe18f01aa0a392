// The interfaces, enums and exceptions of the Airable client, worked out from their callers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Airable
{
    /// <summary>
    /// One catalogue service: its browse tree, objects, searches, favourite and playlist requests, and sign-in.
    /// </summary>
    public interface IAirableClient : IDisposable
    {
        string DeviceId { get; }
        string ServiceId { get; }
        string ServiceEndpoint { get; }
        IObservable<string> CurrentUsername { get; }
        IObservable<EAirableServiceState> State { get; }
        Task<IReadOnlyList<IAirableObject>> GetRootBrowseTree(CancellationToken cancellationToken);
        Task<IAirableObject> GetObject(string objectUrl, CancellationToken cancellationToken);
        Task<IAirableObject> SearchAlbums(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchArtists(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchPlaylists(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchTracks(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchRadio(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchPodcasts(string query, CancellationToken cancellationToken);
        Task<IAirableObject> SearchMixes(string query, CancellationToken cancellationToken);
        Task<bool> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken);
        Task<IAirableObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken);
        Task<bool> Login(string username, string password);
        Task Logout();
        Task Refresh();
        Task<string> GetOAuthLoginUrl();
        bool TryParseRedirectUrl(Uri uri);
    }

    /// <summary>
    /// The API version's part of a client: search URLs, sign-in, and what a refresh reply means.
    /// </summary>
    internal interface IAirableClientContext
    {
        AirableClient ClientInstance { get; set; }
        string BuildSearchQuery(string searchEndpoint, string searchQuery, EAirableSearchCategory category);
        Task<bool> Login(string username, string password);
        void OnTaskComplete(Task<IAirableObject> refreshTask);
        Task<string> GetOAuthLoginUrl();
        bool TryParseRedirectUrl(Uri uri);
    }

    /// <summary>
    /// The API version's part of the HTTP client: set-up, signing, and judging each reply.
    /// </summary>
    public interface IAirableHttpClientContext
    {
        string DeviceId { get; }
        void ConfigureClient(HttpClient client);
        Task<HttpRequestMessage> SignRequest(HttpRequestMessage request, CancellationToken cancellationToken);
        EAirableRequestResult ProcessRequest(HttpResponseHeaders headers, HttpStatusCode code, IAirableObject parsedObject);
        void Reset();
    }

    public interface IAirableObject
    {
        string ServiceId { get; }
        string ItemType { get; }
        string ItemId { get; }
    }

    public interface IAirableObjectCollection
    {
        IReadOnlyList<IAirableObject> Entries { get; }
        bool CanPage { get; }
        uint TotalNumberOfItems { get; }
        uint AirablePageSize { get; }
        string BasePagingUrl { get; }
        IReadOnlyList<uint> AvailablePageNumbers { get; }
    }

    public interface IAirableObjectDeserializer
    {
        /// <summary>
        /// Null for a token without a valid id or of an unknown type.
        /// </summary>
        IAirableObject LoadFromJson(JToken json);
    }

    /// <summary>
    /// The states of a client. The names after the first eight are the names the streaming services read the same
    /// states under.
    /// </summary>
    public enum EAirableServiceState
    {
        Uninitialized,
        StreamerUnavailable,
        Refreshing,
        RefreshFailed,
        InvalidDetails,
        RequiredLogin,
        LoggedIn,
        LoggedOut,

        Uninitialised = Uninitialized,
        Initialising = Uninitialized,
        ServiceOffline = StreamerUnavailable,
        Subscribing = Refreshing,
        Inactive = Refreshing,
        Browsing = Refreshing,
        New = RefreshFailed,
        ConnectionError = RefreshFailed,
        TokenExpired = RefreshFailed,
        Unauthorized = InvalidDetails,
        [Obsolete("A rejected sign-in is InvalidDetails.")]
        UnauthenticatedFromRemote = InvalidDetails,
        UsernamePasswordRequired = RequiredLogin,
        SignedOut = RequiredLogin,
        NoToken = RequiredLogin,
        SignedIn = LoggedIn,
        Active = LoggedIn,
    }

    public enum EAirableRequestResult
    {
        Success,
        RetryAfterAuthenticationError,
        Error
    }

    public enum EAirableSearchCategory
    {
        Album,
        Artist,
        Playlist,
        Track,
        Radio,
        Podcast,
        Mix
    }

    public enum EAirableNotificationType
    {
        LoginRequired,
        LogoutRequired
    }

    public enum EActionType
    {
        Unknown,
        AddToFavourites,
        RemoveFromFavourites,
        AddToPlaylist,
        RemoveFromPlaylist,
        DeletePlaylist
    }

    public enum EFormButtonType
    {
        Unknown,
        Submit,
        Cancel,
        Forward
    }

    public enum EFormFieldType
    {
        Unknown,
        Text,
        Password,
        Hidden,
        Select
    }

    public enum EMethod
    {
        Get,
        Post,
        Put,
        Delete,
        Patch
    }

    /// <summary>
    /// A client's sign-in change on a service (Key), told to the other clients of that service.
    /// </summary>
    public class AirableNotification
    {
        public AirableNotification(object sender, string key, EAirableNotificationType type)
        {
            Sender = sender;
            Key = key;
            Type = type;
        }

        public object Sender { get; }
        public string Key { get; }
        public EAirableNotificationType Type { get; }
    }

    /// <summary>
    /// An error object the service answered with.
    /// </summary>
    public class AirableRequestException : Exception
    {
        public AirableRequestException(IAirableObject error)
            : base((error as V1.Objects.Error)?.Message ?? (error as V2.Objects.Error)?.Message ?? error?.ItemId)
        {
            Error = error;
        }

        public IAirableObject Error { get; }
    }

    public class DeserialisationException : Exception
    {
        public DeserialisationException(string message)
            : base(message)
        {
        }
    }
}
