/*
 * Returns one status string per method, covering login, token, subscription, room, association and
 * service conditions. Most methods take no arguments. AnonymousBrowsing and Authenticated take a
 * user string, LoginError and LoginErrorWithRetry take a message, and AwaitingToken takes an
 * IPasswordCredentials.
 */
using System;
using CyreTro.Os.App;

namespace StreamingService
{
    public interface IStreamingServiceStatusLocalisation
    {
        String AnonymousBrowsing(String aUser);
        String Authenticated(String aUser);
        String Available();
        String AwaitingCredentials();
        String AwaitingToken(IPasswordCredentials aCredentials);
        String CredentialsDisabled();
        String CredentialsUnavailable();
        String Disposed();
        String FindingService();
        String InvalidLogin();
        String LoggingIn();
        String LoginError(String aMessage);
        String LoginErrorWithRetry(String aMessage);
        String LoginTimeout();
        String NoCredentials();
        String Subscribing();
        String SubscriptionDisabled();
        String PlaylistSourceUnavailable();
        String OAuthNotLoggedIn();
        String OAuthTokenExpired();
        String RefreshingOAuthToken();
        String Unsupported();
        String NotLoggedIn();
        String ServiceDisabled();
        String WaitingForRoom();
        String NotAssociated();
        String InternalError();
    }
}
