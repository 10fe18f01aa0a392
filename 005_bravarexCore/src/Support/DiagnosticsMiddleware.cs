/*
 * Redux middleware that counts every dispatched action, publishes the running total through
 * ActionCount, keeps a tally per action type, and logs each action while logging is enabled, then
 * hands the action on to the next dispatcher.
 */
using meldaTo;
using Redux;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace bravarex.Core.Support
{
    internal class DiagnosticsMiddleware
    {
        private readonly ILog log;
        private readonly Subject<ulong> totalActions;
        private readonly Dictionary<Type, ulong> countsPerAction;
        private bool loggingEnabled;
        private ulong actionCount;

        public DiagnosticsMiddleware(ILog log, bool loggingEnabled = true)
        {
            this.log = log.With("Module", "Diag");
            this.loggingEnabled = loggingEnabled;
            this.actionCount = 0;
            this.totalActions = new Subject<ulong>();
            this.countsPerAction = new Dictionary<Type, ulong>();
        }

        /// <summary>
        /// Given the next dispatcher in the chain, returns a wrapper that records the action and
        /// returns whatever the rest of the chain returns; the store argument is not used.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next => new Dispatcher(action =>
            {
                actionCount++;
                // Subject delivers synchronously, so subscribers see the new total before the
                // action is passed on.
                totalActions.OnNext(actionCount);
                var actionType = action.GetType();

                // The first action of a type adds it with count 1 and later ones increment it, so
                // three dispatches of one type leave 3.
                if (countsPerAction.ContainsKey(actionType))
                    countsPerAction[actionType] += 1;
                else
                    countsPerAction.Add(actionType, 1);
                if (loggingEnabled)
                    log.Write("Action: {0} => {1}", actionCount, actionType);
                return next(action);
            });
        }

        public IObservable<ulong> ActionCount => totalActions;

        public void EnableLogging()
        {
            loggingEnabled = true;
        }

        public void DisableLogging()
        {
            loggingEnabled = false;
        }
    }
}
