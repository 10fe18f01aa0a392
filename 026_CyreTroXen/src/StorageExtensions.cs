/*
 * Adds whole-file text reading and writing to IFile. Each runs on a task that blocks on OpenAsync
 * to get the stream, and failures from opening or from I/O surface through the returned task.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Xen
{
    public static class StorageExtensions
    {
        public static Task<String> ReadAllTextAsync(this IFile aFile)
        {
            return Task.Factory.StartNew(() => 
            {
                using (Stream stream = aFile.OpenAsync(EFileAccessMode.Read).Result)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            });
        }

        public static Task WriteAllTextAsync(this IFile aFile, String aContents)
        {
            return Task.Factory.StartNew(() =>
            {
                using (Stream stream = aFile.OpenAsync(EFileAccessMode.ReadAndWrite).Result)
                {
                    // Truncating first means new text shorter than the old contents leaves none of
                    // the old bytes behind.
                    stream.SetLength(0);
                    // Disposing the writer flushes the text before the stream is closed.
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(aContents);
                    }
                }
            });
        }
    }
}
