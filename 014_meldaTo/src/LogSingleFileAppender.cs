/*
 * Writes entries to one file reached through the IFileSystem abstraction. The constructor creates
 * the file inside a folder path under a root, opens it for reading and writing, and blocks until
 * those async calls finish. Each DoWrite writes the text and requests a moderated flush.
 * GetLogText closes the writer and stream to read the whole file, then reopens it at the end so
 * later writes append.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyreTro.Xen;

namespace meldaTo
{
    public class LogSingleFileAppender : LogFileAppender
    {
        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFolderName, string aFilename, uint aFlushMaxRateTimeout)
            : base(aFileSystem, aFlushMaxRateTimeout)
        {
            try
            {
                // Task.Run followed by .Result blocks the constructor until the async create and
                // open finish; a failure surfaces as AggregateException.
                iFile = Task.Run(() => CreateLogFile(aLogRoot, aFolderName, aFilename)).Result;

                iStream = Task.Run(() => iFile.OpenAsync(EFileAccessMode.ReadAndWrite)).Result;
                iTextWriter = new StreamWriter(iStream);
            }
            catch (AggregateException aex)
            {
                // Every inner exception is marked as handled, so a failed create or open leaves
                // iTextWriter null and later writes are skipped.
                aex.Handle((e) =>
                {
                    return true;
                });
            }
            catch (ArgumentNullException)
            {

            }
        }

        /// <summary>
        /// A null root makes CreateLogFile ask the file system for local application storage.
        /// </summary>
        public LogSingleFileAppender(IFileSystem aFileSystem, string aFolderName, string aFilename, uint aFlushMaxRateTimeout)
            : this(aFileSystem, null, aFolderName, aFilename, aFlushMaxRateTimeout)
        {
        }

        public LogSingleFileAppender(IFileSystem aFileSystem, string aFolderName, string aFilename)
            : this(aFileSystem, aFolderName, aFilename, 0)
        {
        }

        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFolderName, string aFilename)
            : this(aFileSystem, aLogRoot, aFolderName, aFilename, 0)
        {
        }

        /// <summary>
        /// An empty folder name puts the file directly in aLogRoot.
        /// </summary>
        public LogSingleFileAppender(IFileSystem aFileSystem, IFolder aLogRoot, string aFilename)
            : this(aFileSystem, aLogRoot, string.Empty, aFilename)
        {
        }

        protected override void DoWrite(string aMessage)
        {
            lock (iLock)
            {
                if (iTextWriter != null)
                {
                    try
                    {
                        iTextWriter.Write(aMessage);
                        // Passing true routes the flush through the moderator when one exists;
                        // otherwise the writer is flushed at once.
                        Flush(true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        protected override string GetLogText()
        {
            lock (iLock)
            {
                try
                {
                    try
                    {
                        if (iTextWriter != null)
                        {
                            // The writer is flushed before disposal so buffered text reaches the
                            // file before it is read.
                            iTextWriter.Flush();
                            iTextWriter.Dispose();
                            iTextWriter = null;
                        }
                        if (iStream != null)
                        {
                            iStream.Dispose();
                            iStream = null;
                        }
                        // If construction failed and iFile is null, this throws inside the task,
                        // and the outer catch turns that into an empty result.
                        return Task.Run(() => iFile.ReadAllTextAsync()).Result;
                    }
                    finally
                    {
                        try
                        {
                            // The reopen runs in finally, whether or not the read succeeded;
                            // seeking to the end keeps later writes from overwriting what is
                            // already in the file.
                            iStream = Task.Run(() => iFile.OpenAsync(EFileAccessMode.ReadAndWrite)).Result;
                            iStream.Seek(0, SeekOrigin.End);
                            iTextWriter = new StreamWriter(iStream);
                        }
                        catch (AggregateException aex)
                        {
                            aex.Handle((e) =>
                            {
                                return true;
                            });
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                catch (AggregateException aex)
                {
                    aex.Handle((e) =>
                    {
                        return true;
                    });
                }
                catch (IOException)
                {
                }
                // Reached only when the read threw.
                return string.Empty;
            }
        }

        async Task<IFile> CreateLogFile(IFolder aLogRoot, string aFolderName, string aFilename)
        {
            if (aLogRoot == null)
            {
                aLogRoot = await iFileSystem.CreateLocalApplicationStorage();
            }
            var folder = aLogRoot;
            if (!string.IsNullOrEmpty(aFolderName))
            {
                // aFolderName is split on the file system's separator, and each segment is opened
                // or created inside the previous one; with separator '/', "logs/app" gives folder
                // "app" inside "logs".
                var splitFolders = aFolderName.Split(iFileSystem.DirectorySeparator);
                foreach (var folderPath in splitFolders)
                {
                    folder = await folder.CreateFolderAsync(folderPath, EFileSystemCollisionOption.OpenIfExists);
                }
            }
            return await folder.CreateFileAsync(aFilename, EFileSystemCollisionOption.ReplaceExisting);
        }

        IFile iFile;
    }
}
