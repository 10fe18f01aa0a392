/*
 * Immutable Redux action records for browsing: favouriting and unfavouriting media, streaming
 * service login, logout and relogin, search state, blacklisted endpoints, and layout and sorting
 * preferences. Each record only carries constructor values through get-only properties and does no
 * work itself. BrowseMiddleware intercepts the favourite, unfavourite, login, logout and relogin
 * actions, acts on them and returns without passing them to the next dispatcher. It passes the
 * other actions on unchanged.
 */
using System;
using System.Collections.Generic;
using Redux;
using CyreTro.Os.App;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using Newtonsoft.Json;
using bravarex.Core.Support.JsonConverters;

namespace bravarex.Core.Browse.Store
{
    class MediaEndpointFavourite: IAction
    {
        /// <summary>
        /// Delegates with a no-op lambda, so an action built through this overload still has a
        /// non-null Callback to hand to the favourites manager.
        /// </summary>
        public MediaEndpointFavourite(IEnumerable<IMediaMetadata> metadata): this(metadata, () => {}){}

        /// <summary>
        /// The middleware passes the same Callback to SetFavourited once for each item in Metadata,
        /// not once per action.
        /// </summary>
        public MediaEndpointFavourite(IEnumerable<IMediaMetadata> metadata, Action callback)
        {
            Metadata = metadata;
            Callback = callback;
        }

        /// <summary>
        /// BrowseMiddleware enumerates this sequence several times (the loop, Count() and First()),
        /// so a lazily built sequence is evaluated again on each pass.
        /// </summary>
        public IEnumerable<IMediaMetadata> Metadata { get; }

        public Action Callback { get; }
    }

    class MediaEndpointUnfavourite: IAction
    {
        /// <summary>
        /// Same no-op default as the favourite action, so Callback is not null when only metadata
        /// is supplied.
        /// </summary>
        public MediaEndpointUnfavourite(IEnumerable<IMediaMetadata> metadata): this(metadata, () => {}){}

        public MediaEndpointUnfavourite(IEnumerable<IMediaMetadata> metadata, Action callback)
        {
            Metadata = metadata;
            Callback = callback;
        }

        public IEnumerable<IMediaMetadata> Metadata { get; }

        public Action Callback { get; }
    }

    /// <summary>
    /// OverwriteLogins decides which call the middleware makes: true goes to
    /// LoginFullHouseOverwrite and false goes to LoginFullHouse, both with the same id, username
    /// and password.
    /// </summary>
    class StreamingServiceLoginFullHouse: IAction
    {
        public StreamingServiceLoginFullHouse(string streamingServiceId, string username, string password, bool overwriteLogins)
        {
            StreamingServiceId = streamingServiceId;
            Username = username;
            Password = password;
            OverwriteLogins = overwriteLogins;
        }

        public string StreamingServiceId { get; }

        /// <summary>
        /// The credentials are written to JSON through the custom converters named in these
        /// attributes, so serialising the action does not use the default string output for them.
        /// </summary>
        [JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
        public string Username { get; }

        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string Password { get; }

        public bool OverwriteLogins { get; }
    }

    class StreamingServiceLoginSelectedRoom: IAction
    {
        public StreamingServiceLoginSelectedRoom(string streamingServiceId, string username, string password)
        {
            StreamingServiceId = streamingServiceId;
            Username = username;
            Password = password;
        }

        public string StreamingServiceId { get; }

        /// <summary>
        /// Same converters as the full-house login, applied to the single-room credentials.
        /// </summary>
        [JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
        public string Username { get; }

        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string Password { get; }
    }

    class StreamingServiceLogout: IAction
    {
        public StreamingServiceLogout(string streamingServiceId)
        {
            StreamingServiceId = streamingServiceId;
        }

        public string StreamingServiceId { get; }
    }

    /// <summary>
    /// The property is named ServiceId here, unlike the StreamingServiceId used by the other login
    /// and logout actions. The middleware reads it under this name.
    /// </summary>
    class StreamingServiceReloginSelectedRoom: IAction
    {
        public StreamingServiceReloginSelectedRoom(string serviceId)
        {
            ServiceId = serviceId;
        }

        public string ServiceId { get; }
    }

    /// <summary>
    /// Besides any direct use, the middleware dispatches this with true whenever a current subnet
    /// or current IP setting action passes through it.
    /// </summary>
    class BrowseSetSearching: IAction
    {
        public BrowseSetSearching(bool isSearching)
        {
            IsSearching = isSearching;
        }

        public bool IsSearching { get; }
    }

    class BrowseAddBlacklistedEndpoint: IAction
    {
        public BrowseAddBlacklistedEndpoint(string endpointId)
        {
            EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    class BrowseRemoveBlacklistedEndpoint: IAction
    {
        public BrowseRemoveBlacklistedEndpoint(string endpointId)
        {
            EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>
    /// Id keys the preference that BrowseRemoveLayoutPreference later removes, so both must use the
    /// same identifier.
    /// </summary>
    class BrowseSetLayoutPreference: IAction
    {
        public BrowseSetLayoutPreference(string id, ELayoutMode layoutMode)
        {
            Id = id;
            LayoutMode = layoutMode;
        }

        public string Id { get; }

        public ELayoutMode LayoutMode { get; }
    }

    class BrowseRemoveLayoutPreference: IAction
    {
        public BrowseRemoveLayoutPreference(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// The sorting option is paired with an endpoint key, so a preference applies per endpoint
    /// rather than globally.
    /// </summary>
    class SetSortingPreference: IAction
    {
        public SetSortingPreference(ContentSorting.EContentSortingOption sortingOption, string endpointKey)
        {
            SortingOption = sortingOption;
            EndpointKey = endpointKey;
        }

        public ContentSorting.EContentSortingOption SortingOption { get; }

        public string EndpointKey { get; }
    }
}
