// Stand-in for PCLStorage (not served): local storage as real folders and files under the device folder.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PCLStorage
{
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DeviceFileSystem();
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using var stream = await file.OpenAsync(FileAccess.Read).ConfigureAwait(false);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using var stream = await file.OpenAsync(FileAccess.ReadAndWrite).ConfigureAwait(false);
            stream.SetLength(0);
            using var writer = new StreamWriter(stream, new UTF8Encoding(false));
            await writer.WriteAsync(contents).ConfigureAwait(false);
        }
    }

    internal class DeviceFileSystem : IFileSystem
    {
        // The device folder is given by the host (TALREREN_DEVICE_DIR); a "device" folder in the
        // current directory otherwise. Local storage is its "files" folder.
        public IFolder LocalStorage
        {
            get
            {
                var device = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR");
                if (string.IsNullOrEmpty(device))
                    device = Path.Combine(Environment.CurrentDirectory, "device");
                var path = Path.Combine(Path.GetFullPath(device), "files");
                Directory.CreateDirectory(path);
                return new DeviceFolder(path);
            }
        }
    }

    internal class DeviceFolder : IFolder
    {
        public DeviceFolder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DeviceFolder(path));
        }

        /// <summary>
        /// Every method of this folder does its work on the calling thread before it returns.
        /// Errors such as a missing folder are thrown by the call itself rather than held in the
        /// returned task, whereas PCLStorage's async methods move off the calling thread and fail
        /// through the task.
        /// </summary>
        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Folder not found: " + path);
            return Task.FromResult<IFolder>(new DeviceFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var mode = option == CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate;
            using (new FileStream(path, mode, System.IO.FileAccess.Write, FileShare.ReadWrite))
            {
            }
            return Task.FromResult<IFile>(new DeviceFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found: " + path, path);
            return Task.FromResult<IFile>(new DeviceFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        /// <summary>
        /// Any folder can be deleted here, local storage itself included, whereas PCLStorage
        /// refuses to delete its root storage folder.
        /// </summary>
        public Task DeleteAsync()
        {
            if (!Directory.Exists(Path))
                throw new DirectoryNotFoundException("Folder not found: " + Path);
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    internal class DeviceFile : IFile
    {
        public DeviceFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.ReadAndWrite
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("File not found: " + Path, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
