/*
 * Writes log records through single-file and rolling appenders into a temporary folder made for
 * each test. It then checks the plain text, the JSON form and the files on disk. The constructor
 * makes the folder and its file-system view, and Dispose deletes the folder, so every test starts
 * from an empty directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using meldaTo;
using meldaTo.Appenders;
using meldaTo.Records;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Foundation
{
    public class LogTests : IDisposable
    {
        readonly string iPath;
        readonly IFileSystem iFileSystem;
        readonly IFolder iRoot;

        public LogTests()
        {
            iPath = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(iPath);
            iFileSystem = new FileSystem(FileSystemTests.Environment());
            // A constructor cannot await, so the folder lookup is waited on with Result.
            iRoot = iFileSystem.GetFolderFromPathAsync(iPath).Result;
        }

        public void Dispose()
        {
            Directory.Delete(iPath, true);
        }

        [Fact]
        public void RecordsWrittenToTheLogFileAreReadBackWithTheirProperties()
        {
            // The third argument is a relative folder path joined with the file system's
            // separator, which the last assert finds as logs/app under the temporary folder.
            using (var appender = new LogSingleFileAppender(iFileSystem, iRoot, "logs" + iFileSystem.DirectorySeparator + "app", "UserLog.txt"))
            {
                var log = new Log(appender);
                // With gives a log that carries the properties for this write only; the next Write
                // on log shows none.
                log.With("user", 42).With("room", "Kitchen").Write("started");
                log.Write("volume {0} of {1}", 30, 100);

                // Exactly two pieces after splitting means LogText has no newline after its last
                // record.
                var lines = appender.LogText.Split(System.Environment.NewLine);
                Assert.Equal(2, lines.Length);
                // Properties follow the colon directly as [key-value] pairs, while a record
                // without them has a space before its message.
                Assert.EndsWith(":[user-42] [room-Kitchen] started", lines[0]);
                Assert.EndsWith(": volume 30 of 100", lines[1]);
                Assert.Contains("[room-Kitchen] started", File.ReadAllText(Path.Combine(iPath, "logs", "app", "UserLog.txt")));
            }
        }

        [Fact]
        public void ReadingTheLogTextLetsLaterRecordsAppendAndANewAppenderStartsEmpty()
        {
            using (var appender = new LogSingleFileAppender(iFileSystem, iRoot, "UserLog.txt"))
            {
                var log = new Log(appender);
                log.Write("first");
                Assert.EndsWith("first", appender.LogText);
                log.Write("second");
                var text = appender.LogText;
                // The earlier record stays ahead of the later one, so reading LogText did not
                // reset what had been written.
                Assert.True(text.IndexOf("first") >= 0 && text.IndexOf("first") < text.IndexOf("second"));
            }
            using (var appender = new LogSingleFileAppender(iFileSystem, iRoot, "UserLog.txt"))
            {
                new Log(appender).Write("third");
                // A new appender on the same file name starts without the previous appender's
                // records.
                Assert.DoesNotContain("first", appender.LogText);
            }
        }

        [Fact]
        public void JsonFormattedRecordsReadBackAsRecordsWithProperties()
        {
            using (var appender = new LogSingleFileAppender(iFileSystem, iRoot, "log.json"))
            {
                appender.Format = new LogJsonFormatter();
                var log = new Log(appender);
                log.With("user", "ann").Write("signed in");
                log.Write("signed out");

                // With the JSON formatter, LogText is one JSON array of records, read back with
                // the converter for their properties.
                var records = JsonConvert.DeserializeObject<List<LogRecord>>(appender.LogText, new LogPropertyConverter());
                Assert.Equal(new[] { "signed in", "signed out" }, records.Select(r => r.Message));
                var property = records[0].Properties.Single();
                Assert.Equal("user", property.Key);
                Assert.Equal("ann", property.Value);
                Assert.Empty(records[1].Properties);
            }
        }

        [Fact]
        public void ParamsAndExceptionRecordsCarryTheirDetailsButNotTheLogsProperties()
        {
            using (var appender = new LogSingleFileAppender(iFileSystem, iRoot, "UserLog.txt"))
            {
                var log = new Log(appender).With("user", 7);
                log.Write("state", new Dictionary<string, object> { { "volume", 30 } });
                log.Write("failed", new InvalidOperationException("boom"));

                var text = appender.LogText;
                // The dictionary is written as JSON on the line after the message, and the
                // exception as its type and message on the line after.
                Assert.Contains(": state" + System.Environment.NewLine + "{\"volume\":30}", text);
                Assert.Contains(": failed" + System.Environment.NewLine + "System.InvalidOperationException: boom", text);
                // These two overloads leave out the properties the log carries.
                Assert.DoesNotContain("[user-7]", text);
            }
        }

        [Fact]
        public async Task RollingAppenderWritesTodaysFileAndPrunesOldOnes()
        {
            // The old file named as a date is expected to be removed, and the file not named as a
            // date to be kept.
            File.WriteAllText(Path.Combine(iPath, "2000-01-01"), "old");
            File.WriteAllText(Path.Combine(iPath, "notes.txt"), "kept");
            var appender = new LogRollingFileAppender(iPath, TimeSpan.FromHours(1), 1, 3);
            try
            {
                new Log(appender).With("zone", 2).Write("rolled");
                // Awaiting FlushTask makes sure the record has reached the file before it is read.
                await appender.FlushTask();

                // The rolling appender names each file by the local date in yyyy-MM-dd form.
                var today = Path.Combine(iPath, DateTime.Now.ToString("yyyy-MM-dd"));
                Assert.Contains(":[zone-2] rolled", File.ReadAllText(today));
                Assert.False(File.Exists(Path.Combine(iPath, "2000-01-01")));
                Assert.True(File.Exists(Path.Combine(iPath, "notes.txt")));
            }
            finally
            {
                appender.Dispose();
            }
        }
    }
}
