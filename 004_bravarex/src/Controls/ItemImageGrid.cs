/*
 * A grid of four image views, made once in the constructor. Setting Datum converts it to a
 * thumbnail list and loads the first four thumbnails into the tiles in order; tiles without a
 * thumbnail, or all of them when the datum is null, are cleared.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using CyreTro.Os.App;

namespace bravarex.Controls
{
    // A two by two grid of the thumbnails of a datum's contents (a playlist's artwork tiles).
    public class ItemImageGrid : LinearLayout
    {
        private const int kTileCount = 4;
        private readonly ImageView[] iTiles = new ImageView[kTileCount];
        private IMediaDatum iDatum;

        public ItemImageGrid(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
            for (int i = 0; i < kTileCount; i++)
            {
                iTiles[i] = new ImageView(aContext);
                // The tiles are added in index order, which is the order thumbnails fill them.
                AddView(iTiles[i]);
            }
        }

        // Tiles without a thumbnail are cleared.
        public IMediaDatum Datum
        {
            get => iDatum;
            set
            {
                iDatum = value;
                // Example: two thumbnails fill tiles 0 and 1 and clear tiles 2 and 3; six
                // thumbnails show only the first four.
                var thumbnails = value == null ? null : MediaMetadataArtworkThumbnailsValueConverter.Convert(value);
                for (int i = 0; i < kTileCount; i++)
                {
                    iTiles[i].SetNewImagePath(thumbnails != null && i < thumbnails.Count ? thumbnails[i] : null);
                }
            }
        }
    }
}
