/*
 * Routes browse navigation. On construction it registers handlers for several streaming and radio
 * services and for cloud playlists. It then follows the store's list of configured media endpoints
 * and adds or removes a handler for each music server. The store subscription only reacts when
 * that list changes, and each update is compared with the list seen at the last successful update.
 * Login routes go to the default handler instead of a sub handler, and Dispose ends the
 * subscription.
 */
using bravarex.Core.Browse.AirableRadio;
using bravarex.Core.Browse.CalmRadio;
using bravarex.Core.Browse.CloudPlaylist;
using bravarex.Core.Browse.Deezer;
using bravarex.Core.Browse.SelbeliaServer;
using bravarex.Core.Browse.Qobuz;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.Tidal;
using bravarex.Core.Browse.TuneIn;
using bravarex.Core.Browse.UPnP;
using bravarex.Core.Navigation;
using bravarex.Core.Navigation.Store;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using IStore                = Redux.IStore<bravarex.Core.AppState>;

namespace bravarex.Core.Browse
{
    internal class BrowseRouter : Router, IDisposable
    {
        public const string kRouteLogin = "login";

        public const string kLoginServiceId = "serviceId";

        public const string kCloudPlaylists = global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;

        private const string kBaseSegment = "Browse";

        private readonly IDisposable?                       configuredEndpointsSubscription;
        private readonly IStore                             store;
        /// <summary>
        /// Endpoint ids from the last successful update, with "radio" left out. It starts empty, so
        /// the first update treats every configured id as new.
        /// </summary>
        private IEnumerable<string>                         configuredEndpoints;

        /// <summary>
        /// "Browse" is passed as both segment arguments, and the base router reads its navigation
        /// state from state.Browse.NavigationState.
        /// </summary>
        public BrowseRouter(IStore store) : base(kBaseSegment, kBaseSegment, store, new BrowseNavigationHandler(), state => state.Browse.NavigationState)
        {
            configuredEndpoints             = new string[] { };

            CalmRadioNavigationHandler calmRadioNavigationHandler   = new CalmRadioNavigationHandler();
            AddHandler(calmRadioNavigationHandler);

            QobuzNavigationHandler qobuzNavigationHandler           = new QobuzNavigationHandler();
            AddHandler(qobuzNavigationHandler);

            TidalNavigationHandler tidalNavigationHandler           = new TidalNavigationHandler();
            AddHandler(tidalNavigationHandler);

            TuneInNavigationHandler tuneInNavigationHandler         = new TuneInNavigationHandler();
            AddHandler(tuneInNavigationHandler);

            CloudPlaylistNavigationHandler cloudPlaylistsHandler    = new CloudPlaylistNavigationHandler();
            AddHandler(cloudPlaylistsHandler);

            DeezerNavigationHandler deezerHandler                   = new DeezerNavigationHandler();
            AddHandler(deezerHandler);

            AirableRadioNavigationHandler airableHandler            = new AirableRadioNavigationHandler();
            AddHandler(airableHandler);

            // @NOTE - media servers are added later by the subscription...
            this.store                      = Mvx.IoCProvider.Resolve<IStore>();
            // DistinctUntilChanged on the configured endpoint list means UpdateHandlers runs for
            // the first state, and later only when the selected list differs by default equality
            // from the previous one.
            configuredEndpointsSubscription = this.store.DistinctUntilChanged(state => state.Browse.ConfiguredMediaEndpoints).Subscribe(state =>
            {
                UpdateHandlers(state.Browse);
            });
        }

        /// <summary>
        /// Example: with previous {a, b} and a new list {b, c, radio}, enabled is {b, c}, so c is
        /// added and a is removed.
        /// </summary>
        private void UpdateHandlers(Store.BrowseState state)
        {
            try
            {
                IEnumerable<string> enabled = state.ConfiguredMediaEndpoints.Where(id => id != "radio");
                IEnumerable<string> toAdd = enabled.Except(configuredEndpoints);
                IEnumerable<string> toRemove = configuredEndpoints.Except(enabled);

                foreach (string id in toAdd)
                {
                    // Ids without a cache entry are skipped, because the type used to pick a
                    // handler comes from the cache.
                    if (state.MediaEndpointCache.ContainsKey(id))
                    {
                        var typeInfo = state.GetEndpointTypesFromId(id);

                        INavigationHandler? subHandler = null;
                        // Only Music endpoints get a handler here. Library and Itunes map to their
                        // own server handlers, UPnP and Device share the UPnP handler, and unknown
                        // subtypes are only logged. Cloud playlists and streaming services get
                        // none in this method.
                        switch (typeInfo.Type)
                        {
                            case EMediaEndpointType.CloudPlaylist:
                                subHandler = null;
                                break;
                            case EMediaEndpointType.Music:
                                switch (typeInfo.SubType)
                                {
                                    case EMediaEndpointSubType.Library:
                                        subHandler = new SelbeliaServerLibraryNavigationHandler(id);
                                        break;
                                    case EMediaEndpointSubType.Itunes:
                                        subHandler = new SelbeliaServerItunesNavigationHandler(id);
                                        break;
                                    case EMediaEndpointSubType.UPnP:
                                    case EMediaEndpointSubType.Device:
                                        subHandler = new UpnpNavigationHandler(id);
                                        break;
                                    default:
                                        Mvx.IoCProvider.Resolve<meldaTo.ILog>().With("BrowseRouter", "UpdateSubRouters").Write("Found MediaServer with type: {0} and don't know what router to create for them.", typeInfo.SubType);
                                        break;
                                }
                                break;
                            case EMediaEndpointType.StreamingService:
                                subHandler = null;
                                break;
                            default:
                                subHandler = null;
                                break;
                        }

                        if (subHandler != null)
                        {
                            AddHandler(subHandler);
                        }
                    }
                }

                foreach (string id in toRemove)
                {
                    // Removal only happens for Music endpoints and looks the handler up by
                    // endpoint id in SubHandlers; an id already missing from the cache keeps its
                    // handler.
                    if (state.MediaEndpointCache.ContainsKey(id))
                    {
                        MediaEndpointState item = state.MediaEndpointCache[id];

                        INavigationHandler? subHandler = null;
                        if (item.Type == EMediaEndpointType.Music)
                        {
                            SubHandlers.TryGetValue(id, out subHandler);
                        }

                        if (subHandler != null)
                        {
                            RemoveHandler(subHandler);
                        }
                    }
                }

                // Reached only when no exception occurred, so after a failure the next update
                // compares against the older list again.
                configuredEndpoints = enabled;
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<meldaTo.ILog>().With("BrowseRouter", "UpdateSubRouters").Write("Store subscription failed", e);
            }
        }

        /// <summary>
        /// Segments whose path is "streamingservicelogin" resolve to the default handler; every
        /// other segment uses the base lookup.
        /// </summary>
        protected override INavigationHandler? GetSubHandlerForSegment(string segment, string handlerKey = "")
        {
            // Use our default route here which is linked to navigation service. Normally all top level handlers would be registered.
            if (RouteHelpers.DescribeRoute(segment).Path == "streamingservicelogin")
            {
                return DefaultHandler;
            }

            return base.GetSubHandlerForSegment(segment, handlerKey);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ending the store subscription stops any further handler updates.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                configuredEndpointsSubscription?.Dispose();
            }
        }
    }
}
