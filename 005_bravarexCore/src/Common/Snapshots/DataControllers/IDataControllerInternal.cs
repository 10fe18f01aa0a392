/*
 * Internal controller members: the current snapshot total, the session controller, a switch into
 * loading, and a way to run an action while snapshot updates are held back.
 */
using bravarex.Core.Common.Snapshots.Sessions;
using System;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    internal interface IDataControllerInternal
    {
        uint CurrentSnapshotTotal { get; }
        ISessionController SessionController { get; }

        void SetLoading();

        void ExecuteWhilePreventingSnapshotUpdates(Action action);
    }
}
