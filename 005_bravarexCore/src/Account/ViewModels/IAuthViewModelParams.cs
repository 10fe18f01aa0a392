/*
 * Navigation parameters for the authentication screen.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Account.ViewModels
{
    /// <summary>
    /// Carries the auth and redirect URLs, a token, where to return afterwards, the message text,
    /// and flags for how the screen was opened and what to do on success.
    /// </summary>
    public interface IAuthViewModelParams : IBravarexViewModelParams
    {
        string AuthUrl { get; set; }

        string RedirectUrl { get; set; }

        string CrsfToken { get; set; }

        string ReturnRoute { get; set; }

        string ReturnRouteHandler { get; set; }

        string MessageHeader { get; set; }

        string MessageBody { get; set; }

        bool IsPresentedFromMainView { get; set; }

        bool ConfigurePlaylistsOnSuccess { get; set; }
    }
}
