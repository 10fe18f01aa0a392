/*
 * Read-only name, URI and artwork URI of a sender, as passed to IProxyReceiver.Play.
 */
namespace CyreTro.Os.App
{
    public interface ISenderMetadata
    {
        string Name { get; }
        string Uri { get; }
        string ArtworkUri { get; }
    }
}
