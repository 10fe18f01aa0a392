/*
 * Read-only link shape exposing a Rel string and an Href string.
 */
namespace CyreTro.CloudPlaylist.Models
{
    public interface ILink
    {
        string Rel { get; }
        
        string Href { get; }
    }
}
