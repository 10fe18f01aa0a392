/*
 * Four kinds of playback source; Playlist is the default value because it is the first member.
 */
namespace bravarex.Core.Common
{
    public enum ETargetSource
    {
        Playlist,
        Radio,
        Podcast,
        Mix,
    }
}
