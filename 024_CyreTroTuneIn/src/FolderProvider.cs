/*
 * FolderProvider publishes the user's preset folders through a watchable that starts with an empty
 * list. Update fetches the folders on the calling thread and pushes them into the watchable. AddTo
 * queues a preset addition on the watchable thread. Dispose releases the watchable.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.TuneIn
{
    public class FolderProvider : IFolderProvider, IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly TuneInClient iClient;
        private readonly ITagManager iTagManager;
        private Watchable<IEnumerable<IFolder>> iWatchableFolders;
        private IEnumerable<IFolder> iLocalFolders;

        public FolderProvider(IWatchableThread aWatchableThread, ITagManager aTagManager, TuneInClient aClient)
        {
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iTagManager = aTagManager;
            iLocalFolders = new List<IFolder>();
            iWatchableFolders = new Watchable<IEnumerable<IFolder>>(iWatchableThread, "TuneIn.WatchableFolders", iLocalFolders);
        }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders { get { return iWatchableFolders; } }

        public void Update()
        {
            // Result blocks the caller until the folder list arrives.
            var task = iClient.UserFolders(iClient.CancellationToken).Result;
            // The whole range from 0 to Total is read. Each fragment replaces the stored list
            // rather than adding to it, so if data comes in several fragments, the last one wins.
            task.Read(0, task.Total, iClient.CancellationToken, aFragment =>
            {
                iLocalFolders = aFragment.Data;
                iWatchableFolders.Update(aFragment.Data);
            }, null, null);
        }

        public void AddTo(string aFolderId, IMediaDatum aMediaDatum)
        {
            iWatchableThread.Schedule(() =>
            {
                // The preset id comes from the media datum's browse-id tag. Wait blocks the
                // watchable thread until the add request finishes.
                iClient.AddUserPreset(aFolderId, aMediaDatum[iTagManager.Browse.Id].Value, iClient.CancellationToken).Wait();
            });
        }

        public void Dispose()
        {
            iWatchableFolders.Dispose();
        }
    }
}
