/*
 * Internal hook that adds tags to a manager, one ITag for each call.
 */
namespace CyreTro.Os.App
{
    internal interface ITagManagerInitialiser
    {
        void Add (ITag aTag);
    }
}
