/*
 * An internal hook that takes an action to run behind service authentication.
 */
using System;

namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    internal interface IStreamingServiceAuthenticationHandler
    {
        void RequestAuthenticatedAction(Action theAction);
    }
}
