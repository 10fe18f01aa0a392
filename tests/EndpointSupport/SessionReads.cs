using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Tests.EndpointSupport
{
    public static class SessionReads
    {
        /// <summary>Makes the request on the watchable thread and reads the whole (first) snapshot it gives.</summary>
        public static Task<List<IMediaDatum>> Read(IWatchableThread thread, IMediaEndpointSession session, Action<Action> request)
        {
            var result = new TaskCompletionSource<List<IMediaDatum>>();
            thread.Schedule(() =>
            {
                session.Error = e => result.TrySetException(e);
                request(() => session.Snapshot.Read(0, session.Snapshot.Total, CancellationToken.None, f => result.TrySetResult(f.Data.ToList())));
            });
            return result.Task;
        }

        /// <summary>
        /// Shows the playlists, makes a playlist "Road Trip" of the track once they are given, and reads the playlists the
        /// session shows next.
        /// </summary>
        public static Task<List<IMediaDatum>> AfterMakingAPlaylist(IWatchableThread thread, IMediaEndpointSession session, IMediaEndpointPlaylists manager, ITagManager tags, IMediaDatum playlists, IMediaDatum track)
        {
            var title = new MediaMetadata();
            title.Add(tags.Playlist.Title, "Road Trip");
            var given = 0;
            return Read(thread, session, read => session.Browse(playlists, () => { if (given++ == 0) manager.CreatePlaylist(title, new[] { track }); else read(); }));
        }
    }
}
