#nullable enable

namespace bravarex.Core.Support.Store.Replay
{
    /// <summary>
    /// I provide an API to LogWriter, using write-only semantics.  I store
    /// replay logs when running debug/development builds.
    /// </summary>
    internal interface IReplayFileWriter
    {
        /// <summary>
        /// Read access to cached replay file contents.
        /// </summary>
        string GetText();

        /// <summary>
        /// I flush (write to disk) any cached replay data into the users' App
        /// data folder.
        /// </summary>
        void Flush();

        /// <summary>
        /// I cause the passed entry to be serialized and stored with other
        /// entries.  There's no guarantee it'll be written to disk immediately.
        /// </summary>
        void WriteEntry(ReplayEntry entry);
    }
}
