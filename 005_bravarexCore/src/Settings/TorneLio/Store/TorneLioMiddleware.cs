/*
 * Intercepts the send action in the Redux pipeline, builds a ticket from its trimmed fields
 * through the injected factory and submits it to the endpoint. The action is still passed on so
 * the reducer can mark the send as in flight. When the endpoint calls back, success dispatches a
 * log-attach action and clears the comment. Failure dispatches a result action, which the reducer
 * turns into the failure state.
 */
using System;

using Linn.Ticketing;
using Linn.Ticketing.Interfaces;

using Redux;

namespace bravarex.Core.Settings.TorneLio.Store
{
    /// <summary>
    /// Redux middleware that submits a ticket when it sees TorneLioSend and turns the endpoint
    /// callback into store actions.
    /// </summary>
    internal class TorneLioMiddleware
    {
        public TorneLioMiddleware(
            Func<ETicketType, string, string, string, string, ITicket> factory,
            ITicketEndpoint endpoint)
        {
            this.factory = factory;
            this.endpoint = endpoint;
        }

        /// <summary>
        /// Follows the usual Redux middleware shape: given the store, it wraps the next dispatcher.
        /// Any action other than the send action passes through unchanged.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return (next => action =>
                {
                    var appAction = action as TorneLioSend;
                    if (appAction != null)
                    {
                        // Send the ticket 
                        Send(store, appAction);

                        // but still dispatch it, since we need to know it's sending
                        return next(action);
                    }
                    return next(action);
                });

        }

        private void Send(IStore<AppState> store, TorneLioSend action)
        {
            // The factory takes the type, forename, surname, email and comment in that order. Each
            // string is trimmed here, so a null field throws before anything is submitted.
            ITicket ticket = factory(
                action.Type,
                action.Forename.Trim(),
                action.Surname.Trim(),
                action.Email.Trim(),
                action.Comment.Trim());

            // The callback runs whenever the endpoint reports back, and it dispatches through the
            // store captured in this closure.
            endpoint.Submit(ticket, result =>
                {
                    if (result.Succeeded)
                    {
                        store.Dispatch(new TorneLioAttachDsLog(result));
                        store.Dispatch(new TorneLioSetComment(string.Empty));
                    }
                    else
                    {
                        // Ticket/Enhancement reporting failed
                        store.Dispatch(new TorneLioResult(result, 0));
                    }
                });
        }

        private readonly Func<ETicketType, string, string, string, string, ITicket> factory;
        private readonly ITicketEndpoint endpoint;
    }
}
