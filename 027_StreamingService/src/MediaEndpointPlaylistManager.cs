/*
 * Keeps two id-keyed registries, each behind its own lock: the playlist calls of endpoints that
 * can edit playlists, and the playlist checker of each service. Register finds the playlist calls
 * either on the endpoint itself or on the PlaylistManager of one of three service endpoint types,
 * and refuses any other endpoint. Both lookups throw for a missing id, so callers check
 * IsRegistered or IsCheckerRegistered first. Registering again under an id replaces the earlier
 * entry, and Dispose empties both registries without disposing what they hold.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz.MediaEndpoint;
using CyreTro.Tidal.MediaEndpoint;
using Airable.MediaEndpoint;

namespace StreamingService
{
    /// <summary>
    /// The playlist calls of each endpoint that edits playlists (one that is an IMediaEndpointPlaylists, or a service
    /// endpoint with a PlaylistManager), and the playlist checker of each service, both by id.
    /// </summary>
    public class MediaEndpointPlaylistManager : IMediaEndpointPlaylistManager, IDisposable
    {
        private readonly Dictionary<string, IMediaEndpointPlaylists> handlers = new Dictionary<string, IMediaEndpointPlaylists>();
        private readonly Dictionary<string, IMediaEndpointPlaylistsChecker> checkers = new Dictionary<string, IMediaEndpointPlaylistsChecker>();

        public bool IsRegistered(string endpointId)
        {
            lock (handlers)
            {
                return handlers.ContainsKey(endpointId);
            }
        }

        public bool IsRegistered(IProxyMediaEndpoint endpoint)
        {
            return IsRegistered(endpoint.Id);
        }

        /// <summary>
        /// False for an endpoint that does not edit playlists.
        /// </summary>
        public bool Register(IProxyMediaEndpoint endpoint)
        {
            // The casts are tried in order and the first non-null result wins, so an endpoint that
            // implements the playlist interface directly is used as it is, even if it also has a
            // PlaylistManager.
            var playlists = endpoint as IMediaEndpointPlaylists
                            ?? (endpoint as TidalMediaEndpoint)?.PlaylistManager
                            ?? (endpoint as QobuzMediaEndpoint)?.PlaylistManager
                            ?? (endpoint as AirableMediaEndpoint)?.PlaylistManager;
            if (playlists == null)
            {
                return false;
            }
            lock (handlers)
            {
                // Indexer assignment rather than Add, so a second endpoint with the same id
                // replaces the first instead of throwing.
                handlers[endpoint.Id] = playlists;
            }
            return true;
        }

        public void UnRegister(IProxyMediaEndpoint endpoint)
        {
            lock (handlers)
            {
                handlers.Remove(endpoint.Id);
            }
        }

        public IMediaEndpointPlaylists GetHandlerFor(string endpointId)
        {
            lock (handlers)
            {
                // The dictionary indexer throws KeyNotFoundException for an id that is not
                // registered; there is no null result to test for.
                return handlers[endpointId];
            }
        }

        public bool IsCheckerRegistered(string endpointId)
        {
            lock (checkers)
            {
                return checkers.ContainsKey(endpointId);
            }
        }

        public void RegisterChecker(IMediaEndpointPlaylistsChecker checker)
        {
            lock (checkers)
            {
                // Keyed by the checker's own ServiceId, so removing by id and removing by checker
                // reach the same entry.
                checkers[checker.ServiceId] = checker;
            }
        }

        public void UnRegisterChecker(string endpointId)
        {
            lock (checkers)
            {
                checkers.Remove(endpointId);
            }
        }

        public void UnRegisterChecker(IMediaEndpointPlaylistsChecker checker)
        {
            UnRegisterChecker(checker.ServiceId);
        }

        public IMediaEndpointPlaylistsChecker GetCheckerFor(string endpointId)
        {
            lock (checkers)
            {
                return checkers[endpointId];
            }
        }

        public void Dispose()
        {
            lock (handlers)
            {
                handlers.Clear();
            }
            lock (checkers)
            {
                checkers.Clear();
            }
        }
    }
}
