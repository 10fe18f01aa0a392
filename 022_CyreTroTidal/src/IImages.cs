/*
 * Three image strings keyed by size: large, small and medium.
 */
namespace CyreTro.Tidal
{
    public interface IImages
    {
        string Large { get; }
        string Small { get; }
        string Medium { get; }
    }
}
