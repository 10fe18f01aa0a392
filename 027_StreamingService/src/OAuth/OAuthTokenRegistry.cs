/*
 * Keeps the OAuth tokens of each service and keeps the secure storage in step with them.
 * RegisterService loads a service's stored token details into an observable list; Observe turns
 * one of those details into a live token through the service's factory, and Register adds one from
 * a login. Each live token has a subject keyed by service id and token id, plus a watcher that
 * stores its details again when its refresh token changes. One lock guards all shared state, and
 * RegisterService must come before Observe for that service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CyreTro.MediaEndpoint.Support;
using meldaTo;

namespace StreamingService.OAuth
{
    /// <summary>
    /// The tokens of every registered service, kept in the secure storage: a service's stored tokens are listed as
    /// soon as it is registered and rebuilt (and refreshed) when first observed, so a login outlives the app.
    /// </summary>
    public class OAuthTokenRegistry : IOAuthTokenRegistry, IDisposable
    {
        private readonly object lockObject = new object();
        private readonly IOAuthTokenSecureStorage storage;
        private readonly ILog log;
        private readonly Dictionary<string, IOAuthTokenFactory> factories = new Dictionary<string, IOAuthTokenFactory>();
        /// <summary>
        /// One list subject per service, made on first use with an empty list, so AvailableTokens
        /// can be observed before the service is registered and receives the stored list once it
        /// is.
        /// </summary>
        private readonly Dictionary<string, BehaviorSubject<IEnumerable<OAuthTokenDetails>>> available = new Dictionary<string, BehaviorSubject<IEnumerable<OAuthTokenDetails>>>();
        private readonly Dictionary<(string, string), BehaviorSubject<IOAuthToken>> tokens = new Dictionary<(string, string), BehaviorSubject<IOAuthToken>>();
        private readonly Dictionary<(string, string), IDisposable> refreshWatchers = new Dictionary<(string, string), IDisposable>();

        public OAuthTokenRegistry(IOAuthTokenSecureStorage storage, ILog log)
        {
            this.storage = storage;
            this.log = log;
        }

        public void RegisterService(string serviceId, IOAuthLoginHandler handler, IOAuthTokenFactory factory)
        {
            lock (lockObject)
            {
                factories[serviceId] = factory;
                Available(serviceId).OnNext(storage.GetTokens(serviceId).ToList());
            }
        }

        public IObservable<IEnumerable<OAuthTokenDetails>> AvailableTokens(string serviceId)
        {
            lock (lockObject)
            {
                return Available(serviceId);
            }
        }

        public bool IsServiceLoggedIn(string serviceId)
        {
            lock (lockObject)
            {
                return Available(serviceId).Value.Any();
            }
        }

        /// <summary>
        /// The live token of the given details, built from them by the service's factory the first time.
        /// </summary>
        public IObservable<IOAuthToken> Observe(OAuthTokenDetails token)
        {
            lock (lockObject)
            {
                var key = (token.ServiceId, token.TokenId);
                if (!tokens.TryGetValue(key, out var subject))
                {
                    // Throws KeyNotFoundException when RegisterService has not been called for the
                    // token's service. The token is built only once; later calls for the same key
                    // share its subject.
                    var created = factories[token.ServiceId].Create(token);
                    subject = new BehaviorSubject<IOAuthToken>(created);
                    tokens[key] = subject;
                    WatchRefreshToken(created);
                }
                return subject;
            }
        }

        /// <summary>
        /// A token from a login; it replaces one of the same id, and is stored.
        /// </summary>
        public void Register(IOAuthToken token)
        {
            lock (lockObject)
            {
                var key = (token.ServiceId, token.TokenId);
                if (tokens.TryGetValue(key, out var subject))
                {
                    // The old token's refresh watcher is disposed first so it can no longer store
                    // details, then the new token is published, and only then is the old one
                    // disposed, so observers are not left holding a disposed token.
                    var old = subject.Value;
                    refreshWatchers[key].Dispose();
                    subject.OnNext(token);
                    old.Dispose();
                }
                else
                {
                    tokens[key] = new BehaviorSubject<IOAuthToken>(token);
                }
                WatchRefreshToken(token);
                // Storing drops any listed details with the same token id before adding the new
                // ones, so a service never lists one id twice.
                Store(token.ServiceId, token.TokenId, new OAuthTokenDetails(token));
            }
            log.With(nameof(OAuthTokenRegistry), nameof(Register)).Write($"{token.ServiceId} => token {token.TokenId} registered.");
        }

        public void Remove(string serviceId, string tokenId)
        {
            lock (lockObject)
            {
                Drop((serviceId, tokenId));
                Store(serviceId, tokenId, null);
            }
        }

        public void RemoveAll(string serviceId)
        {
            lock (lockObject)
            {
                // The keys are copied with ToList first because Drop removes entries from the
                // dictionary being enumerated.
                foreach (var key in tokens.Keys.Where(k => k.Item1 == serviceId).ToList())
                {
                    Drop(key);
                }
                storage.SetTokens(serviceId, Enumerable.Empty<OAuthTokenDetails>());
                Available(serviceId).OnNext(Enumerable.Empty<OAuthTokenDetails>());
            }
        }

        private BehaviorSubject<IEnumerable<OAuthTokenDetails>> Available(string serviceId)
        {
            if (!available.TryGetValue(serviceId, out var subject))
            {
                subject = new BehaviorSubject<IEnumerable<OAuthTokenDetails>>(Enumerable.Empty<OAuthTokenDetails>());
                available[serviceId] = subject;
            }
            return subject;
        }

        /// <summary>
        /// A refresh token that changes is stored again.
        /// </summary>
        private void WatchRefreshToken(IOAuthToken token)
        {
            var key = (token.ServiceId, token.TokenId);
            // Skip(1) drops the first value emitted after subscribing, so only later refresh-token
            // values cause a store. Assigning by key replaces the entry, which is why callers
            // dispose any earlier watcher before calling this.
            refreshWatchers[key] = token.RefreshTokenSubject.Skip(1).Subscribe(_ =>
            {
                // The callback is invoked by the token rather than by a registry method, so it
                // takes the registry lock itself before reading the list and writing storage.
                lock (lockObject)
                {
                    Store(token.ServiceId, token.TokenId, new OAuthTokenDetails(token));
                }
            });
        }

        private void Drop((string, string) key)
        {
            if (tokens.TryGetValue(key, out var subject))
            {
                // The token is disposed and its subject completed, so observers see the stream end
                // rather than receiving a null token.
                refreshWatchers[key].Dispose();
                refreshWatchers.Remove(key);
                tokens.Remove(key);
                subject.Value.Dispose();
                subject.OnCompleted();
            }
        }

        /// <summary>
        /// Stores the service's token list with the given id left out and the given details (if any) added, and
        /// publishes it.
        /// </summary>
        private void Store(string serviceId, string tokenId, OAuthTokenDetails details)
        {
            // Example: with ids A and B listed, Store(serviceId, "B", details) keeps A and appends
            // the new B details; with null details the result is just A, which is how Remove
            // deletes an id.
            var list = Available(serviceId).Value.Where(d => d.TokenId != tokenId).ToList();
            if (details != null)
            {
                list.Add(details);
            }
            // Storage is written before the list is published, so subscribers reacting to the new
            // list already find storage matching it.
            storage.SetTokens(serviceId, list);
            Available(serviceId).OnNext(list);
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                foreach (var key in tokens.Keys.ToList())
                {
                    Drop(key);
                }
                // Every live token and watcher is dropped here, but storage is left untouched, so
                // the stored tokens load again at the next RegisterService.
                foreach (var subject in available.Values)
                {
                    subject.Dispose();
                }
            }
        }
    }
}
