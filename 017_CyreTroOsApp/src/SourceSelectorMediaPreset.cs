using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Wraps a preset so that it plays through its own source and reports playing only when that
    /// source is the group's current source.
    /// </summary>
    internal class SourceSelectorMediaPreset : MediaPreset
    {
        readonly ITopologySource source;
        readonly IMediaPreset preset;

        public SourceSelectorMediaPreset(ITopologySource source, bool playing, IMediaPreset preset)
            : base(preset)
        {
            this.source = source;
            this.preset = preset;

            // For external sources, the metadata indicates whether the source is active.
            // The point of this class is to take that notion of metadata-indicated activeness
            // (i.e. playing) and make it apply to all sources, including internal sources.
            Index = this.preset.Index;
            Selected = this.preset.Selected;
            Buffering = this.preset.Buffering;
            // A preset counts as playing only if it reports so itself and its source is the one
            // selected in the group. For example a playing radio preset on an inactive source
            // shows as not playing.
            Playing = this.preset.Playing && playing;
        }

        public override Task Play()
        {
            // The source is selected before playing the preset so the play request reaches the
            // source that owns it.
            source.Select();
            return this.preset.Play();
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return preset.CreateIdentifier();
        }
    }
}
