using System.Linq;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;

namespace bravarex.Core.Common
{
    /// <summary>
    /// What the app's track collector gathers for a player's playlist: any item with an audio URI
    /// plays, and typed items are opened for their tracks, except radio stations and episodes.
    /// </summary>
    internal class StandardTrackCollectorPolicy : ITrackCollectorPolicy
    {
        private readonly ITagManager tagManager;

        public StandardTrackCollectorPolicy(ITagManager tagManager, uint maxTracks)
        {
            this.tagManager = tagManager;
            MaxTracks = maxTracks;
        }

        public uint MaxTracks { get; }

        public bool CanPlay(IMediaDatum datum) => datum[tagManager.Audio.Uri] != null;

        public bool CanExpand(IMediaDatum datum) => datum.Type.Any() && !datum.IsRadioStation() && !datum.IsEpisode();
    }
}
