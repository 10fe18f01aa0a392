/*
 * Checks that TrackCollector expands containers through an endpoint session and collects playable
 * tracks in browse order, stopping at the policy's limit. The endpoint is a DispatchProxy that
 * only answers CreateSession. Its Session serves Browse from the dictionary that Album fills.
 * InlineThread runs scheduled work immediately, on the calling thread. Policy treats any datum
 * with a type as expandable and any datum with a Uri tag as playable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Xunit;

namespace Tests.AppMedia
{
    public class TrackCollectorTests
    {
        private readonly TagManager iTags = new TagManager();
        private readonly Dictionary<string, IMediaDatum[]> iChildren = new Dictionary<string, IMediaDatum[]>();

        private IMediaDatum Album(string aId, int aTracks)
        {
            // Records the album's children under its id. Each child has id aId+i (for example
            // "a1") and a Uri tag but no type, so the policy plays it and never expands it.
            iChildren[aId] = Enumerable.Range(1, aTracks).Select(i =>
            {
                var track = new MediaDatum(aId + i);
                track.Add(iTags.Audio.Uri, "http://127.0.0.1/" + aId + i);
                return (IMediaDatum)track;
            }).ToArray();
            // The album datum itself has the Album type and no Uri, so it is expanded, not played.
            return new MediaDatum(aId, iTags.Audio.Album);
        }

        [Fact]
        public async Task CollectionStopsAtThePolicyLimitKeepingBrowseOrder()
        {
            // Creates an object implementing IProxyMediaEndpoint whose every call goes to
            // FakeEndpoint.Invoke. The cast goes through object because the static type is the
            // interface.
            var endpoint = DispatchProxy.Create<IProxyMediaEndpoint, FakeEndpoint>();
            ((FakeEndpoint)(object)endpoint).Children = iChildren;
            var collector = new TrackCollector(new InlineThread(), new Policy(iTags, 4));
            var progress = new List<int>();

            // Two albums of three tracks against a limit of 4 give a1, a2, a3 from the first and
            // only b1 from the second. The last collected count reported through the progress
            // callback must be 4.
            var tracks = await collector.Collect(endpoint, new[] { Album("a", 3), Album("b", 3) }, CancellationToken.None, null, (pending, collected) => progress.Add(collected));

            Assert.Equal(new[] { "a1", "a2", "a3", "b1" }, tracks.Select(t => t.Id));
            Assert.Equal(4, progress.Last());
        }

        private class Policy : ITrackCollectorPolicy
        {
            private readonly ITagManager iTags;

            public Policy(ITagManager aTags, uint aMax)
            {
                iTags = aTags;
                MaxTracks = aMax;
            }

            public uint MaxTracks { get; }
            /// <summary>
            /// Any type at all marks a container. The test's tracks have none.
            /// </summary>
            public bool CanExpand(IMediaDatum datum) { return datum.Type.Any(); }
            /// <summary>
            /// Playable only when the Uri tag is present.
            /// </summary>
            public bool CanPlay(IMediaDatum datum) { return datum[iTags.Audio.Uri] != null; }
        }

        /// <summary>Runs scheduled work at once, on the caller's thread.</summary>
        private class InlineThread : IWatchableThread
        {
            public void Assert() { }
            /// <summary>
            /// Both run the action at once, so work the collector schedules runs nested inside the
            /// call that scheduled it.
            /// </summary>
            public void Schedule(Action aAction) { aAction(); }
            public void Execute(Action aAction) { aAction(); }
        }

        /// <summary>An endpoint whose sessions browse the test's albums.</summary>
        public class FakeEndpoint : DispatchProxy
        {
            /// <summary>
            /// Set right after the proxy is created, before any session is requested.
            /// </summary>
            public Dictionary<string, IMediaDatum[]> Children;

            protected override object Invoke(MethodInfo aMethod, object[] aArgs)
            {
                // The second argument of CreateSession is taken as the callback that receives the
                // new session. Every other call gets null back.
                if (aMethod.Name == nameof(IProxyMediaEndpoint.CreateSession))
                    ((Action<IMediaEndpointSession>)aArgs[1])(new Session(Children));
                return null;
            }
        }

        private class Session : IMediaEndpointSession
        {
            private readonly Dictionary<string, IMediaDatum[]> iChildren;

            public Session(Dictionary<string, IMediaDatum[]> aChildren)
            {
                iChildren = aChildren;
            }

            public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get { return new EMediaEndpointSessionCapabilities[0]; } }
            public IReadOnlyList<ITag> SortingOptions { get { return new ITag[0]; } }
            public int MaxItemCountForSortingAndFiltering { get { return 0; } }
            public bool Sort(ITag tag) { return false; }
            public bool Filter(string query) { return false; }
            public Action<Exception> Error { set { } }
            public IWatchableSnapshot<IMediaDatum> Snapshot { get; private set; }
            public void List(ITag aTag, Action aCallback) { }
            public void Match(ITag aTag, string aValue, Action aCallback) { }
            public void Dispose() { }

            public void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false)
            {
                // Replaces the snapshot with the browsed datum's children, then signals
                // completion. An id never passed to Album throws KeyNotFoundException.
                Snapshot = new Snapshot(iChildren[aDatum.Id]);
                aCallback();
            }
        }

        private class Snapshot : IWatchableSnapshot<IMediaDatum>
        {
            private readonly IMediaDatum[] iItems;

            public Snapshot(IMediaDatum[] aItems)
            {
                iItems = aItems;
            }

            public uint Total { get { return (uint)iItems.Length; } }
            public IEnumerable<uint> Alpha { get { return null; } }

            public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
            {
                // Returns a fragment that starts at aIndex and holds at most aCount items. A read
                // past the end gives an empty fragment.
                aCallback(new WatchableFragment<IMediaDatum>(aIndex, iItems.Skip((int)aIndex).Take((int)aCount).ToArray()));
            }
        }
    }
}
