/*
 * Builds IOAuthToken objects for one service, and each of them shares the log, the thread and the
 * login handler given at construction. One overload wraps a newly obtained token together with its
 * id and username. The other rebuilds a token from stored OAuthTokenDetails.
 */
using System.Reactive.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    public class OAuthTokenFactory : IOAuthTokenFactory
    {
        private readonly string serviceId;
        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly IOAuthLoginHandler loginHandler;

        public OAuthTokenFactory(string serviceId, meldaTo.ILog log, IWatchableThread thread, IOAuthLoginHandler loginHandler)
        {
            this.serviceId = serviceId;
            this.log = log;
            this.thread = thread;
            this.loginHandler = loginHandler;
        }

        public IOAuthToken Create(CyreTro.MediaEndpoint.Support.OAuthToken token, string tokenId, string username)
        {
            // The service id comes from this factory, so the new token always carries the service
            // it was registered under.
            return new OAuthToken(this.log, this.thread, this.loginHandler,
                                  token, this.serviceId, tokenId, username);
        }

        public IOAuthToken Create(OAuthTokenDetails details)
        {
            // The service id and other values come from the stored details, not from this
            // factory's serviceId.
            return new OAuthToken(this.log, this.thread, this.loginHandler, details);
        }
    }
}
