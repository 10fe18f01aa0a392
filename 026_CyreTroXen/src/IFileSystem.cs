/*
 * Platform-neutral storage: a file system yields folders by path or as the app's local storage,
 * folders create subfolders and files by name with a collision option, and files open as streams.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyreTro.Xen
{
    public enum EFileAccessMode
    {
        Read,
        ReadAndWrite,
        /// <summary>
        /// Alias with the same value as ReadAndWrite, just as OpenOrCreate below has the same value
        /// as OpenIfExists, so each pair compares equal.
        /// </summary>
        ReadWrite = ReadAndWrite
    }

    public enum EFileSystemCollisionOption
    {
        OpenIfExists,
        ReplaceExisting,
        OpenOrCreate = OpenIfExists
    }

    public interface IFileSystem
    {
        char DirectorySeparator { get; }
        string Combine(string aPath1, string aPath2);
        Task<IFolder> CreateLocalApplicationStorage();
        Task<IFolder> GetFolderFromPathAsync(string aPath);
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string aName, EFileSystemCollisionOption aOption);
        Task<IFile> CreateFileAsync(string aName, EFileSystemCollisionOption aOption);
    }

    public interface IFile
    {
        Task<Stream> OpenAsync(EFileAccessMode aMode);
    }
}
