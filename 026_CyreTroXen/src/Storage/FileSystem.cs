/*
 * Implements the storage interfaces synchronously over System.IO and returns already-completed
 * tasks. Folder and File hold only a path: the file system or a parent folder creates them on disk
 * first, and every stream they open shares read, write and delete with other handles.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Xen.Storage
{
    /// <summary>
    /// IFileSystem over System.IO; local application storage is the environment's user data folder.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public FileSystem(Environment aEnvironment)
        {
            iEnvironment = aEnvironment;
        }

        public char DirectorySeparator { get { return Path.DirectorySeparatorChar; } }

        public string Combine(string aPath1, string aPath2)
        {
            return Path.Combine(aPath1, aPath2);
        }

        public Task<IFolder> CreateLocalApplicationStorage()
        {
            // CreateDirectory does nothing when the folder already exists, so repeated calls reuse
            // it.
            Directory.CreateDirectory(iEnvironment.UserDataPath);
            return Task.FromResult<IFolder>(new Folder(iEnvironment.UserDataPath));
        }

        public Task<IFolder> GetFolderFromPathAsync(string aPath)
        {
            if (!Directory.Exists(aPath))
            {
                // Thrown directly rather than as a faulted task, because the check runs before any
                // task exists.
                throw new DirectoryNotFoundException(aPath);
            }
            return Task.FromResult<IFolder>(new Folder(aPath));
        }

        readonly Environment iEnvironment;
    }

    class Folder : IFolder
    {
        public Folder(string aPath)
        {
            iPath = aPath;
        }

        public Task<IFolder> CreateFolderAsync(string aName, EFileSystemCollisionOption aOption)
        {
            var path = Path.Combine(iPath, aName);
            // ReplaceExisting deletes the folder and everything in it, so it comes back empty; any
            // other option keeps an existing folder and its contents.
            if (aOption == EFileSystemCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<IFile> CreateFileAsync(string aName, EFileSystemCollisionOption aOption)
        {
            var path = Path.Combine(iPath, aName);
            // Opening and closing a stream is what creates the file: FileMode.Create truncates an
            // existing file to zero length, while OpenOrCreate leaves its contents as they are.
            using (new FileStream(path, aOption == EFileSystemCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
            }
            return Task.FromResult<IFile>(new File(path));
        }

        readonly string iPath;
    }

    class File : IFile
    {
        public File(string aPath)
        {
            iPath = aPath;
        }

        public Task<Stream> OpenAsync(EFileAccessMode aMode)
        {
            // Read needs the file to exist, since FileMode.Open throws otherwise; ReadAndWrite
            // creates it if missing. The caller owns the returned stream and disposes it.
            Stream stream = aMode == EFileAccessMode.Read
                ? new FileStream(iPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)
                : new FileStream(iPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            return Task.FromResult(stream);
        }

        readonly string iPath;
    }
}
