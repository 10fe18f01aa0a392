/*
 * Checks the file-system layer against the real disk: making a folder and file in local
 * application storage, and how rewrites and collision options treat an existing file. Environment
 * builds the Android-platform environment that LogTests also uses. Each test works in a uniquely
 * named folder and deletes it recursively in finally, whether or not the asserts pass.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using Xunit;

namespace Tests.Foundation
{
    public class FileSystemTests
    {
        internal static CyreTro.Xen.Environment Environment()
        {
            return new CyreTro.Xen.Environment(new AssemblyInfo(typeof(FileSystemTests).Assembly), EPlatform.Android);
        }

        [Fact]
        public async Task CreatesAFolderAndAFileAndReadsBackWhatWasWritten()
        {
            var environment = Environment();
            IFileSystem fileSystem = new FileSystem(environment);
            // A fresh GUID name keeps runs from seeing each other's files.
            var name = "fs-" + Guid.NewGuid().ToString("N");
            try
            {
                var root = await fileSystem.CreateLocalApplicationStorage();
                var folder = await root.CreateFolderAsync(name, EFileSystemCollisionOption.OpenIfExists);
                var file = await folder.CreateFileAsync("state.json", EFileSystemCollisionOption.ReplaceExisting);
                await file.WriteAllTextAsync("{\"volume\":30}");

                Assert.Equal("{\"volume\":30}", await file.ReadAllTextAsync());
                // Local application storage is expected to map onto the environment's user data
                // path, so the file is looked for there directly.
                Assert.True(File.Exists(Path.Combine(environment.UserDataPath, name, "state.json")));
            }
            finally
            {
                Directory.Delete(Path.Combine(environment.UserDataPath, name), true);
            }
        }

        [Fact]
        public async Task RewritingReplacesTheWholeFileAndCollisionOptionsKeepOrEmptyIt()
        {
            var path = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            try
            {
                IFileSystem fileSystem = new FileSystem(Environment());
                var folder = await fileSystem.GetFolderFromPathAsync(path);
                var file = await folder.CreateFileAsync("a.txt", EFileSystemCollisionOption.OpenIfExists);
                await file.WriteAllTextAsync("a longer first text");
                // Writing the 5-character text over the 19-character one must leave no tail of the
                // older text.
                await file.WriteAllTextAsync("short");
                Assert.Equal("short", await file.ReadAllTextAsync());

                // OpenOrCreate keeps the existing content, while ReplaceExisting below gives an
                // empty file.
                var reopened = await folder.CreateFileAsync("a.txt", EFileSystemCollisionOption.OpenOrCreate);
                Assert.Equal("short", await reopened.ReadAllTextAsync());
                var replaced = await folder.CreateFileAsync("a.txt", EFileSystemCollisionOption.ReplaceExisting);
                Assert.Equal(string.Empty, await replaced.ReadAllTextAsync());
            }
            finally
            {
                Directory.Delete(path, true);
            }
        }
    }
}
