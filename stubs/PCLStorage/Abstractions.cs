// Stand-in for PCLStorage (not served): the folder and file contracts this app calls.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Lacks PCLStorage's GenerateUniqueName and FailIfExists options, so these two members carry
    /// other numbers than in the library.
    /// </summary>
    public enum CreationCollisionOption
    {
        OpenIfExists,
        ReplaceExisting
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Name { get; }

        string Path { get; }

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFolder> GetFolderAsync(string name);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> GetFileAsync(string name);

        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task DeleteAsync();
    }

    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();
    }
}
