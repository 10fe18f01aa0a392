/*
 * Gives an existing preset a new Index and copies its Selected, Buffering and Playing values once,
 * so later changes to the wrapped preset are not seen. Play and CreateIdentifier forward to that
 * preset.
 */
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    internal class MediaPresetReindexed : MediaPreset
    {
        private readonly IMediaPreset iMediaPreset;

        public MediaPresetReindexed(IMediaPreset aMediaPreset, uint aIndex)
            : base(aMediaPreset)
        {
            iMediaPreset = aMediaPreset;
            Index = aIndex;
            Selected = aMediaPreset.Selected;
            Buffering = aMediaPreset.Buffering;
            Playing = aMediaPreset.Playing;
        }

        public override Task Play()
        {
            return iMediaPreset.Play();
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return iMediaPreset.CreateIdentifier();
        }
    }
}
