/*
 * Adds the Deezer-specific steps to a generic Airable client: turning a fetched service response
 * into a service state, and resolving and completing the OAuth login. All work goes through
 * ClientInstance from the base class. It supplies LoginEndpoint, GetObject, Log and Refresh, and
 * it receives URLs, account text and browse items through UpdateEndpoints. A "service" reply
 * yields LoggedIn or RequiredLogin, while action, message and other replies yield Refreshing or
 * RefreshFailed. Navigating back to the OAuth return URL triggers a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Airable.V2.Deezer.Objects;
using Airable.V2.Objects;
using CyreTro.Os.App;
using Action = Airable.V2.Objects.Action;

namespace Airable.V2.Deezer
{
    internal class DeezerClientContext : AirableClientContextV2
    {
        /// <summary>
        /// Substituted into the OAuth button URL, and later compared with navigated URIs to detect
        /// that a login has finished.
        /// </summary>
        private readonly string oauthLoginReturnUrl;

        public DeezerClientContext( string oauthLoginReturnUrl )
        {
            Do.DebugAssert( !String.IsNullOrEmpty( oauthLoginReturnUrl ), "OAuth login URL needs to be present" );
            this.oauthLoginReturnUrl = oauthLoginReturnUrl;
        }

        public override Task<string> GetOAuthLoginUrl()
        {
            Do.Assert( !String.IsNullOrEmpty( ClientInstance.LoginEndpoint ), "No login endpoint" );
            return DoGetOAuthLoginUrl( ClientInstance.LoginEndpoint, ClientInstance.CancellationToken );
        }

        public override bool TryParseRedirectUrl( Uri uri )
        {
            // Only an exact ordinal match of the full absolute URI counts, so the same address
            // with an added query string returns false and no refresh is started.
            bool loginComplete = String.Compare( uri.AbsoluteUri, oauthLoginReturnUrl, StringComparison.Ordinal ) == 0;
            if ( loginComplete )
            {
                ClientInstance.Refresh();
            }

            return loginComplete;
        }

        protected override EAirableServiceState ProcessServiceResponse(
            IAirableObject result )
        {
            // Each cast relies on the deserializer having built the matching class for that type
            // string.
            switch( result.ItemType )
            {
                case "action":
                    return HandleActionResponse((Action)result);
                case "service":
                    return HandleServiceResponse((DeezerService)result);
                case "message":
                    return HandleMessageResponse((Airable.V2.Objects.Message)result);
                default:
                    return HandleUnknownResponse(result);
            }
        }

        private EAirableServiceState HandleActionResponse(Action action)
        {
            // Only the deauthenticate action is understood; any other action id is logged and the
            // refresh counts as failed.
            if (action.ItemId == "account-deauthenticate")
            {
                ClientInstance.Refresh();
                return EAirableServiceState.Refreshing;
            }

            ClientInstance.Log("Deezer-HandleActionResponse", "Unknow message recieved. Id: " + action.ItemId, null);
            return EAirableServiceState.RefreshFailed;
        }

        private EAirableServiceState HandleServiceResponse( DeezerService service )
        {
            Do.Assert( service != null );

            bool loggedIn = service.Account != null;

            // Update states
            string loginUrl = string.Empty;
            string logoutUrl = string.Empty;

            // Exactly one authentication action is expected, keyed "logout" when logged in and
            // "login" otherwise; only its URL is set and the other URL stays empty.
            var credentialsAction = service.Authentication.Actions.SingleOrDefault();
            if (loggedIn)
            {
                Do.Assert(credentialsAction.Key == "logout");
                logoutUrl = credentialsAction.Value.Url;
            }
            else
            {
                Do.Assert(credentialsAction.Key == "login");
                loginUrl = credentialsAction.Value.Url;
            }

            string searchUrl = service.SearchForm?.PostUrl ?? string.Empty;

            // Update accounts
            string userName = service.Account?.Username ?? string.Empty;
            string accountName = service.Account?.Title ?? string.Empty;
            // Example: username "user1" with title "Premium" gives "user1 (Premium)"; an empty
            // title gives "user1", and no account gives an empty string.
            string attributes = string.IsNullOrEmpty(accountName) ? userName : $"{userName} ({accountName})";

            // Update browse tree, and add 'Message' node if it exists.
            var rootBrowseNodeItems = new System.Collections.Generic.List<IAirableObject>(8);
            // The message is put first, and only when the root tree has entries; without them the
            // list stays empty even if a message exists.
            if (service.RootBrowseTree?.Entries != null)
            {
                if (service.Message != null)
                {
                    rootBrowseNodeItems.Add(service.Message);
                }

                rootBrowseNodeItems.AddRange(service.RootBrowseTree.Entries);
            }

            // Endpoints are published before the state is returned, so a logged-out service still
            // exposes its login URL.
            ClientInstance.UpdateEndpoints( loginUrl, logoutUrl, searchUrl, attributes, rootBrowseNodeItems );

            if ( !loggedIn )
            {
                return EAirableServiceState.RequiredLogin;
            }

            return EAirableServiceState.LoggedIn;
        }

        private EAirableServiceState HandleMessageResponse(Airable.V2.Objects.Message message)
        {
            ClientInstance.Log("Deezer-HandleMessageResponse", "Message Id: " + message.ItemId + " - " + message.Description, null);
            return EAirableServiceState.RefreshFailed;
        }

        private EAirableServiceState HandleUnknownResponse(IAirableObject response)
        {
            ClientInstance.Log("Deezer-HandleUnknownResponse", "Expected 'Service' type but got '" + response.ItemType + "' type with id '" + response.ItemId + "'", null);
            return EAirableServiceState.RefreshFailed;
        }


        /// <summary>
        /// Resolves the browser login URL in two requests. The login endpoint's authentication
        /// reply gives the OAuth button URL, which is then fetched and must answer with a redirect
        /// whose Url is the result.
        /// </summary>
        private async Task<string> DoGetOAuthLoginUrl( string loginEndpoint, CancellationToken cancellationToken )
        {
            IAirableObject oauthMethodsResult = await ClientInstance.GetObject( loginEndpoint, cancellationToken );
            string url = ParseAirableOAuthLoginUrl( oauthMethodsResult );
            IAirableObject urlForwardResult = await ClientInstance.GetObject( url, cancellationToken );
            // "oauth" is accepted as well because DeezerObjectDeserializer builds both types as
            // Redirect, and the cast below relies on that.
            if ( urlForwardResult == null || (urlForwardResult.ItemType != "redirect"
                                              && urlForwardResult.ItemType != "oauth"))
            {
                throw new Exception( "Expected 'Redirect' but instead got '" + (urlForwardResult?.ItemType ?? "NULL") + "'." );
            }

            var urlForward = urlForwardResult as Airable.V2.Objects.Redirect;
            return urlForward.Url;
        }

        private string ParseAirableOAuthLoginUrl( IAirableObject loginResult )
        {
            var authenticationResult = loginResult as Objects.Authentication;
            if ( !(loginResult is Objects.Authentication ) )
            {
                throw new Exception( "Unknown object type returned when fetching login methods." );
            }

            var login = authenticationResult.OAuthLogin;
            if ( login == null )
            {
                throw new Exception( "Unable to find OAuth login details." );
            }

            IReadOnlyList<Airable.V2.Objects.FormButton> buttons = login.Buttons;
            // Exactly one button is required; zero buttons or two buttons both throw.
            if ( buttons == null || buttons.Count != 1 )
            {
                throw new Exception( "OAuth login details found, but no login URL was present" );
            }

            // For example, a button URL ending "?return=%return%" gets the URI-escaped return URL
            // in that spot; without the placeholder the URL is used unchanged.
            return buttons.Single().Url.Replace( @"%return%", Uri.EscapeUriString( oauthLoginReturnUrl ) );
        }
    }
}
