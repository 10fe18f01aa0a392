/*
 * One mix image: its integer width and height, plus its URL.
 */
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public interface IMixImage
    {
        int Width { get; }
        int Height { get; }
        string Url { get; }
    }
}
