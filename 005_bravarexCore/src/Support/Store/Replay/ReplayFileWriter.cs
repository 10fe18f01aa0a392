/*
 * Records replay entries as one JSON line each and keeps every line in memory. Once a background
 * task has opened the file, each line is also appended to a replay file under the data folder. The
 * constructor starts the file setup without waiting, so entries written before it finishes, or
 * after it fails, reach only the in-memory log. Writes, flushes and GetText use one lock. When the
 * writer is disabled nothing is recorded, and GetText returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyreTro.Xen;
using meldaTo;

namespace bravarex.Core.Support.Store.Replay
{
    internal class ReplayFileWriter : IReplayFileWriter
    {
        /// <summary>
        /// Written as the first line of the file, as Version:1, ahead of any entry.
        /// </summary>
        private const uint kReplayFileVersion = 1;
        
        private const string kReplayFilename = "bravarex.replay";
        private readonly ILog log;
        private readonly bool enabled;
        private readonly string dataPath;

        private readonly object lockObject;
        private readonly List<string> memoryLog;

        private TextWriter writer;
        
        public ReplayFileWriter(IFileSystem fileSystem, string appRoot, string dataRoot, ILog log, bool enabled)
        {
            this.log = log;
            this.enabled = enabled;
            this.lockObject = new object();
            this.memoryLog = new List<string>();
            
            this.dataPath = fileSystem.Combine(appRoot, dataRoot);
            if (this.enabled)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var dataFolder = await fileSystem.GetFolderFromPathAsync(this.dataPath);

                        // ReplaceExisting makes each construction start a fresh file, dropping the
                        // previous run's replay.
                        var replayFile = await dataFolder.CreateFileAsync(fileSystem.Combine(this.dataPath, kReplayFilename),
                            EFileSystemCollisionOption.ReplaceExisting);
                        var stream = await replayFile.OpenAsync(EFileAccessMode.ReadWrite);
                        
                        this.writer = new StreamWriter(stream);
                        this.WriteFileHeader();
                    }
                    catch (Exception e)
                    {
                        // On failure the writer is left null, so later WriteEntry calls still fill
                        // memoryLog but skip the file.
                        this.log.With(nameof(ReplayFileWriter), "Ctr()").Write("Failed to create replay file on system.", e);
                        this.writer?.Dispose();
                        this.writer = null;
                    }
                });
            }
        }
        
        public void WriteEntry(ReplayEntry entry)
        {
            if (this.enabled)
            {
                lock (this.lockObject)
                {
                    var entryStr = SupportJsonSerialization.Serialize(entry, false);
                    // Each entry goes to memoryLog whether or not the file is open, so GetText
                    // includes entries from before the file was ready.
                    this.memoryLog.Add(entryStr);
                    var str = entryStr.ToCharArray();

                    if (this.writer != null)
                    {
                        this.writer.Write(str, 0, str.Length);
                        this.writer.WriteLine();
                    }
                }
            }
        }

        public void Flush()
        {
            if (this.enabled)
            {
                if (this.writer != null)
                {
                    lock (this.lockObject)
                    {
                        this.writer.Flush();
                    }
                }
            }
        }
        
        
        private void WriteFileHeader()
        {
            if (this.enabled)
            {
                if (this.writer != null)
                {
                    this.writer.WriteLine($"Version:{kReplayFileVersion}");
                }
            }
        }

        public string GetText()
        {
            lock (lockObject)
            {
                // Entries are joined with newlines and exclude the Version header, which only the
                // file receives.
                return string.Join("\n", this.memoryLog);
            }
        }
    }
}
