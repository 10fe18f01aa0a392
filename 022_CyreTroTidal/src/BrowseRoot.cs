/*
 * A browse entry point with a name, a path, flags for which kinds of content it holds, and an
 * image id taken from the JSON "image" key. ArtworkUri(resolution) picks a size, partly by root
 * type, and hands off to TidalClient.GetArtworkUri with ArtworkId.
 */
namespace CyreTro.Tidal
{
    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    using Newtonsoft.Json;

    class BrowseRoot : IBrowseRoot
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool HasPlaylists { get; set; }

        public bool HasArtists { get; set; }

        public bool HasAlbums { get; set; }

        public bool HasTracks { get; set; }
        
        public string RootType { get; set; }
        
        [JsonProperty(PropertyName = "image")]
        public string ArtworkId { get; set; }

        public string ArtworkUri(EArtworkResolution aResolution)
        {

            int width = 0, height = 0;
            // This is an exact, case-sensitive comparison; only the string "genre" switches Medium
            // to the 640x426 shape.
            bool isGenre = RootType == "genre";
            
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                {
                    width = 320;
                    height = 320;
                    break;
                }
                case EArtworkResolution.Medium:
                {
                    width = isGenre ? 640 : 684;
                    height = isGenre ? 426 : 684;
                    break;
                }
                // High is a wide banner of 2560x500 for every root type.
                case EArtworkResolution.High:
                {
                    width = 2560;
                    height = 500;
                    break;
                }
                default:
				{
					Do.Assert(false);                    
					break;
				}
            }
            // Sizes are held as int in this method and cast to uint here; an unknown resolution
            // asserts and otherwise leaves 0x0.
            return ArtworkUri((uint)width, (uint)height);
        }


        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            return TidalClient.GetArtworkUri(ArtworkId, aWidth, aHeight);
        }

        public override string ToString()
        {
            return string.Format("BrowseRoot ({0})", Name);
        }
    }
}
