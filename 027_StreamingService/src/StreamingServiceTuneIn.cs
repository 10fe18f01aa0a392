/*
 * Wires a username/password-based streaming service into the host. Create fills
 * UsernamePasswordBackedStreamingServiceConstructionParams with an endpoint factory and a masking
 * function for logged credential data. It also adds a factory for credential verifiers and the
 * login and logout hooks supplied by the caller. CreateEndpoint builds each endpoint against the
 * credentials service subscription and stamps the username onto it before passing it on.
 * SetRadioPresetNameOn chooses which account a room's radio presets use, depending on login state.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.TuneIn;
using CyreTro.TuneIn.MediaEndpoint;
using StreamingService.OAuth;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace StreamingService
{
    public static class StreamingServiceTuneIn
    {
        public static IOwnedStreamingService Create(meldaTo.ILog log, IWatchableThread thread, IOAuthFactory oauthFactory, IHttpClientFactory httpClientFactory, bool verboseHttpLogging, Func<string, Task> onSuccessfulLogin, Func<string, Task> onSuccessfulLogout, System.IObservable<IStandardRoom> observableRoom, ILocalisedTextProvider textProvider = null)
        {
            var p = new UsernamePasswordBackedStreamingServiceConstructionParams(kServiceId, new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                EndpointFactory = new UsernamePasswordBackedEndpointFactory((c, s, ct, sc, fc) =>
                {
                    CreateEndpoint(log, thread, httpClientFactory, verboseHttpLogging, c, s, ct, sc, fc);
                }),
                DSCredentialDataObfuscator = ObfuscateDSCredentialData,
                CredentialsVerifierFactory = () =>
                {
                    // A new verifier is created each time the factory is invoked, each built with
                    // kPartnerId.
                    return CreateCredentialsVerifier(log, httpClientFactory);
                },
                OnSuccessfulLogin = onSuccessfulLogin,
                OnSuccessfulLogout = onSuccessfulLogout
            };

            // Uses the same PlaylistSourceRequired policy as the OAuth-backed services. The two
            // trailing arguments are passed as null.
            return new UsernamePasswordBackedStreamingService(log, observableRoom, new SourceSelectionPolicyDelegate(SourceSelectionPolicies.PlaylistSourceRequired), p, null, null);
        }

        static ICredentialsVerifier CreateCredentialsVerifier(meldaTo.ILog log, IHttpClientFactory httpClientFactory)
        {
            return new TuneInCredentialsVerifier(httpClientFactory, kPartnerId, log);
        }

        static void CreateEndpoint(meldaTo.ILog log, IWatchableThread thread, IHttpClientFactory httpClientFactory, bool verboseHttpLogging, IPasswordCredentials credentials, ICredentialsServiceSubscription subscription, CancellationToken cancellationToken, Action<IProxyMediaEndpoint> successCallback, Action<Exception> failureCallback)
        {
            // Wraps the caller's success callback so the endpoint learns the username before
            // anyone else receives it.
            var successCb = new Action<IProxyMediaEndpoint>((ep) =>
            {
                if (ep != null)
                {
                    var tunein = ep as ITuneInEndpoint;
                    // Only endpoints implementing ITuneInEndpoint get a username. The cast that
                    // follows throws InvalidCastException if such an endpoint does not also
                    // implement IFavouritingRequiresAuthenticationEndpoint. Null credentials give
                    // an empty username.
                    if (tunein != null)
                        ((IFavouritingRequiresAuthenticationEndpoint)tunein).Username = credentials?.Username ?? string.Empty;
                }

                // Always forwarded, including a null endpoint or one that is not ITuneInEndpoint.
                successCallback.Invoke(ep);
            });

            var opts = new TuneInSessionOptions(string.Empty);

            var restApi = new RestApi(opts.BaseUri, log, kServiceName, httpClientFactory.CreateClient());

            restApi.LoggingEnabled = verboseHttpLogging;

            // The authenticator takes its credentials from the subscription on the given thread.
            // The outcome arrives through the wrapped success callback or failureCallback.
            new TuneInMediaEndpointFactory(new TuneInCredentialsServiceAuthenticator(thread, subscription), new TagManager(), thread, log, restApi, opts).Create(cancellationToken, successCb, failureCallback);
        }

        public const string kSupportedFirmware = "Davaar 33";

        public const string kServiceId = "tunein.com";
        public const string kServiceName = "TuneIn";

        const string kPartnerId = "YOUR_TUNEIN_PARTNER_ID";
        const string kVerificationApi = "Account.ashx";

        const string kWorldwideDefaultPresetsUser = "peltelor";
        
        /// <summary>
        /// Masks the partner id in credential data before it is exposed. Null or empty input is
        /// returned unchanged.
        /// </summary>
        static string ObfuscateDSCredentialData(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // From partnerId": " the greedy .* runs to the last quote on that line, since .
                // stops at a newline. For example, {"a": 1, "partnerId": "abc"} becomes {"a": 1,
                // "partnerId": "********"}.
                return Regex.Replace(data, @"partnerId\"": \"".*\""", @"partnerId"": ""********""");
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// After logout, presets switch to the kWorldwideDefaultPresetsUser account. After login,
        /// they switch to the user's own account. A null room yields an already completed task, so
        /// callers can always await the result.
        /// </summary>
        public static Task SetRadioPresetNameOn(IStandardRoom room, bool login, string username)
        {
            if (!login)
                return room?.SetRadioPresetAccount(kWorldwideDefaultPresetsUser) ?? Task.CompletedTask;
            else
                return room?.SetRadioPresetAccount(username) ?? Task.CompletedTask;
        }
    }
}
