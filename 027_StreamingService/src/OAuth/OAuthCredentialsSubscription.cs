using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService.OAuth
{
    /// <summary>
    /// Publishes one service's login state as ICredentials. The state comes from the service status
    /// reported by proxyOAuth and from the tokens the registry holds for that service.
    /// UpdateCredentials asserts it runs on thread.
    /// </summary>
    internal class OAuthCredentialsSubscription : IOAuthCredentialsSubscription
    {
        private const string kAppId = "LN";
        private readonly ILog log;
        private readonly string serviceId;
        private readonly IProxyOAuth proxyOAuth;
        private readonly IWatchableThread thread;
        private readonly CompositeDisposable disposables;
        private readonly bool isLongLived;
        private readonly DisposeHandler disposeHandler;
        private readonly IDisposable serviceStatusSubscription;
        private readonly Watchable<ICredentials> watchableCredentials;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly object lockObj;
        private readonly IOAuthTokenRegistry tokenRegistry;

        private IDisposable tokenStateWatcher;
        private EOAuthTokenState tokenState;
        private IServiceStatus serviceStatus;
        private IEnumerable<OAuthTokenDetails> availableTokens;
        private IOAuthToken token;

        public OAuthCredentialsSubscription(string serviceId, ILog log, IProxyOAuth proxyOAuth, IWatchableThread thread, IOAuthLoginHandler loginHandler, IOAuthTokenRegistry tokenRegistry, bool isLongLived)
        {
            this.serviceId = serviceId;
            this.log = log;
            this.proxyOAuth = proxyOAuth;
            this.thread = thread;
            this.loginHandler = loginHandler;
            this.tokenRegistry = tokenRegistry;
            this.isLongLived = isLongLived;
            this.lockObj = new object();
            
            this.disposables = new CompositeDisposable();
            this.disposeHandler = new DisposeHandler();
            disposables.Add(disposeHandler);
            
            // Starts as a default OAuthCredentials so subscribers see a value before any status or
            // token arrives.
            watchableCredentials = new Watchable<ICredentials>(thread, "credentials", new OAuthCredentials());
            disposables.Add(watchableCredentials);

            tokenState = EOAuthTokenState.NoToken;
            // An empty sequence keeps the Any and FirstOrDefault calls in GetBestMatchingTokenID
            // valid before the registry first reports.
            availableTokens = Enumerable.Empty<OAuthTokenDetails>(); // Init to valid state

            var availableTokenDisposable = tokenRegistry.AvailableTokens(this.serviceId)
                                                        .Subscribe(tokens =>
                                                        {
                                                            // Registry updates are moved onto thread. They are
                                                            // dropped once disposeHandler has been disposed.
                                                            thread.ScheduleWhenNotDisposed(disposeHandler, () =>
                                                            {
                                                                availableTokens = tokens;
                                                                // Only the token set changed, so credentials are
                                                                // republished only if the chosen token switches.
                                                                UpdateBestMatchingToken(false);
                                                            });
                                                        });
            disposables.Add(availableTokenDisposable);

            serviceStatusSubscription = this.proxyOAuth.ServiceStatus.CreateWatcher(status =>
            {
                serviceStatus = status;
                // Service visibility or presence may change while the token stays the same, so
                // credentials are always republished here.
                UpdateBestMatchingToken(true);
            });
            disposables.Add(serviceStatusSubscription);
        }

        /// <summary>
        /// This method should be called whenever the serviceStatus or or availableTokens changes.
        /// It will look to see if the service is using an already available token.
        /// If it finds one that matches and is different from the current token, set it and UpdateCredentials
        /// If the serviceStatus has changed, we also need to check if this was a "weird" update from Songcast
        /// where the service has lost its token (note - with long lived tokens, we never clean up a token).
        /// UpdateCredentials
        /// </summary>
        /// <param name="serviceStatusChanged"></param>
        private void UpdateBestMatchingToken(bool serviceStatusChanged)
        {
            // Optimisation: usually we expect to already be using the best matching token!
            var bestMatchingTokenId = GetBestMatchingTokenID();

            // Switch when another token is now the best match, or when nothing matches but a token
            // is still held. With best "b" while holding "a", it switches. With best null while
            // holding "a", it drops "a". With best null and no token, nothing changes.
            var shouldSwitchState = bestMatchingTokenId != null && bestMatchingTokenId != token?.TokenId ||
                                    bestMatchingTokenId == null && token != null;

            if (shouldSwitchState)
            {
                // Clean up the current token state watcher
                if (this.tokenStateWatcher != null)
                {
                    // CompositeDisposable.Remove also disposes the watcher, so the old token stops
                    // pushing its state here.
                    disposables.Remove(this.tokenStateWatcher);
                }
                tokenStateWatcher = null;
                
                if (bestMatchingTokenId != null)
                {
                    // There's a token we can use - get it from the registry
                    var observableToken = tokenRegistry.Observe(availableTokens.Single(details => details.TokenId == bestMatchingTokenId));

                    // Pairs each emitted token with every state it reports. Switch drops the
                    // previous token instance's state stream, so a stale token cannot overwrite
                    // the current one.
                    tokenStateWatcher = observableToken.Select(newToken => Observable.CombineLatest(Observable.Return(newToken), newToken.TokenState.ToObservable(), (_, state) => new { Token = newToken, State = state }))
                                                       .Switch()
                                                       .Subscribe(combo =>
                                                       {
                                                           token = combo.Token;
                                                           tokenState = combo.State;
                                                           UpdateCredentials();
                                                       });
                    disposables.Add(tokenStateWatcher);
                }
                else
                {
                    // We don't have any token and we NEED one for this service
                    token = null;
                    tokenState = EOAuthTokenState.NoToken;
                }
            }

            if (serviceStatusChanged || shouldSwitchState)
            {
                UpdateCredentials();
            }
        }

        private string GetBestMatchingTokenID()
        {
            // For login, if this is a long lived token, we check to see if the service is using a token we have available
            // by finding the first token in the service state that is long lived and contained in available tokens.
            if (isLongLived)
            {
                // A token qualifies only if the service reports it as long lived and this registry
                // also holds it. The first one in the service's order wins. The result is null
                // when the status, the service entry or its token list is absent. SingleOrDefault
                // throws if the status lists this service id twice.
                var first = serviceStatus?.Services?.SingleOrDefault(s => s.Id == serviceId)?
                                                    .Tokens?.Where(t => t.IsLongLived && availableTokens.Any(availableToken => t.Id == availableToken.TokenId))
                                                    .Select(token => token.Id).FirstOrDefault();
                return first;
            }
            else
            {
                // This case handles both Peldevio Logins (which use a long lived token but are handled separately)
                // and short lived tokens. Find the first token that exists
                var firstTokenId = availableTokens.FirstOrDefault()?.TokenId;
                return firstTokenId;
            }
        }

        public ECredentialsType Type => ECredentialsType.OAuth;
        public IWatchable<ICredentials> Credentials => watchableCredentials;
        
        public Task Clear()
        {
            // There is nothing to clear until a token has been matched.
            if (this.token == null)
            {
                this.log.With(nameof(OAuthCredentialsSubscription), nameof(Clear)).Write("Clear() called with no token present");
                return Task.CompletedTask;
            }
            
            // The service holds the token under the suffixed id it was set with.
            var tokenId = this.token.TokenId + ":" + kAppId;

            if (!this.isLongLived)
            {
                // Short-lived tokens leave the registry as well as the service. Long-lived ones
                // stay in the registry and are cleared only on the service.
                this.tokenRegistry.Remove(token.ServiceId, token.TokenId);
                return this.proxyOAuth.ClearShortLivedToken(this.serviceId, tokenId);
            }
            else
            {
                return this.proxyOAuth.ClearLongLivedToken(this.serviceId, tokenId);
            }
        }

        public Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false)
        {
            var currentToken = this.token;
            if (currentToken == null)
            {
                this.log.With(nameof(OAuthCredentialsSubscription), nameof(GetAccessToken)).Write("GetAccessToken() called with no token present");
                return Task.FromException<string>(new InvalidOperationException("No token present"));
            }
            return currentToken.GetAccessToken(cancellationToken, forceRefresh);
        }

        public Task SetLongLivedToken(string tokenId, string refreshToken)
        {
            // The service holds tokens under "<tokenId>:<kAppId>". UpdateCredentials uses the same
            // suffix for short-lived tokens.
            return this.proxyOAuth.SetToken(this.serviceId, tokenId + ":" + kAppId, refreshToken, true);
        }

        private void UpdateCredentials()
        {
            thread.Assert();

            // With no status yet, or a status without this service, a NoToken state is reported
            // with an empty username and token id.
            if (serviceStatus == null || !serviceStatus.Services.Any(x => x.Id == this.serviceId))
            {
                watchableCredentials.Update(new OAuthCredentials(true, false, false, EOAuthTokenState.NoToken, string.Empty, string.Empty));
                return;
            }

            var serviceInfo = serviceStatus.Services.Single(x => x.Id == this.serviceId);
            // token is read only when tokenState is not NoToken.
            var username = tokenState == EOAuthTokenState.NoToken ? string.Empty : token.Username; 
            var tokenId = tokenState == EOAuthTokenState.NoToken ? string.Empty : token.TokenId; 
            watchableCredentials.Update(new OAuthCredentials(true, serviceInfo.Visible, true, tokenState, username, tokenId));

            // Every republish with a present short-lived token writes its current refresh token to
            // the service again under the suffixed id.
            if (tokenState == EOAuthTokenState.TokenPresent && !isLongLived)
            {
                // We have a short-lived token. Set this into proxyOAuth. See #CDS-3613-19
                var peldevioTokenId = this.token.TokenId + ":" + kAppId;
                proxyOAuth.SetToken(this.serviceId, peldevioTokenId, this.token.RefreshToken, false);

            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the registry and status subscriptions and the current token watcher.
                // Disposing disposeHandler stops any queued registry update from running.
                disposables.Dispose();
            }
        }
    }
}
