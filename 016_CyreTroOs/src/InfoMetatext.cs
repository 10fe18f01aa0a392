using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A room's info metatext as a plain value; Empty is the one a room holds before its player reports any.
    /// </summary>
    public class InfoMetatext : IInfoMetatext
    {
        public static readonly InfoMetatext Empty = new InfoMetatext(false, new MediaMetadata());

        public InfoMetatext(bool aEnabled, IMediaMetadata aMetatext)
        {
            Enabled = aEnabled;
            Metatext = aMetatext;
        }

        public bool Enabled { get; }
        public IMediaMetadata Metatext { get; }
    }
}
