/*
 * Broadcasts cloud playlist change signals: SignalChange pushes a new EventArgs through a Subject
 * to whoever is subscribed to WhenCloudPlaylistsChange at that moment, and Dispose disposes the
 * subject.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace jalteZo
{
    internal class CloudPlaylistChangeWatcher : ICloudPlaylistChangeWatcher, IManualTriggeredCloudPlaylistWatcher
    {
        private readonly Subject<EventArgs> whenChanged;

        public CloudPlaylistChangeWatcher()
        {
            whenChanged = new Subject<EventArgs>();
        }

        public IObservable<EventArgs> WhenCloudPlaylistsChange
        {
            get
            {
                return whenChanged;
            }
        }

        public void SignalChange()
        {
            // A Subject keeps no history, so subscribers that arrive later never see this signal.
            whenChanged.OnNext(new EventArgs());
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                whenChanged?.Dispose();
            }
        }

        #endregion IDisposable
    }
}
