using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The snapshot handed to consumers, wrapping each preset with its source and whether that
    /// source is active.
    /// </summary>
    internal class SourceSelectorWatchableSnapshot : IWatchableSnapshot<IMediaPreset>
    {
        readonly ITopologySource source;
        readonly bool playing;
        readonly IWatchableSnapshot<IMediaPreset> snapshot;

        /// <summary>
        /// Empty placeholder used before the first real snapshot arrives; Total reads 0 and Alpha
        /// null, but Read must not be called on it.
        /// </summary>
        public SourceSelectorWatchableSnapshot()
        {
        }

        public SourceSelectorWatchableSnapshot(ITopologySource source, bool playing, IWatchableSnapshot<IMediaPreset> snapshot)
        {
            this.source = source;
            this.playing = playing;
            this.snapshot = snapshot;
        }
        public uint Total => snapshot?.Total ?? 0;
        public IEnumerable<uint> Alpha => snapshot?.Alpha;
        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, System.Action<IWatchableFragment<IMediaPreset>> aCallback)
        {
            Do.Assert(snapshot != null);
            snapshot.Read(aIndex, aCount, aCancellationToken, (values) =>
            {
                // pass on results so that remaining lazy loading logic is able to work as it used to in PlayManager.
                // modify metadata of the preset in the process, but that is alright.
                // this indicates that SourceSelectorSnapshot doesn't particularly agree with the other lazy loading code,
                // since it is at this level that SourceSelectorSnapshot is nullable.
                var list = new List<IMediaPreset>();
                // A fragment with null data yields an empty list rather than a failure.
                if (values.Data != null)
                {
                    foreach (var value in values.Data)
                    {
                        if (value != null)
                        {
                            list.Add(new SourceSelectorMediaPreset(source, playing, value));
                        }
                        else
                        {
                            // Null entries are kept in place so list positions still line up with
                            // aIndex plus offset.
                            list.Add(null);
                        }
                    }
                }
                // The fragment keeps the requested start index so callers can place the items.
                var fragment = new WatchableFragment<IMediaPreset>(aIndex, list);
                aCallback(fragment);
            });
        }
    }
}
