/*
 * Settable parameters for an authentication view, adding addresses, a token, message text and two
 * flags to the base route parameters.
 */
#nullable enable
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Account.ViewModels
{
    public class AuthViewModelParams : BravarexViewModelParams, IAuthViewModelParams
    {
        public AuthViewModelParams(string sourceHandler, string routeSegment) : base(sourceHandler, routeSegment){}
        public string AuthUrl { get; set; }
        public string RedirectUrl { get; set; }
        public string CrsfToken { get; set; }
        /// <summary>
        /// Only the two return-route properties are declared nullable; the other strings are
        /// non-nullable under the enabled nullable context.
        /// </summary>
        public string? ReturnRoute { get; set; }
        public string? ReturnRouteHandler { get; set; }
        public string MessageHeader { get; set; }
        public string MessageBody { get; set; }
        public bool IsPresentedFromMainView { get; set; }
        public bool ConfigurePlaylistsOnSuccess { get; set; }
    }
}
