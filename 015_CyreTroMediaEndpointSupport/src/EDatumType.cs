/*
 * Kinds of media item a datum can represent, from albums to mixes.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public enum EDatumType
    {
        Album,
        Artist,
        Playlist,
        Track,
        Container,
        RadioStation,
        RadioShow,
        Podcast,
        Episode,
        Mix
    }
}
