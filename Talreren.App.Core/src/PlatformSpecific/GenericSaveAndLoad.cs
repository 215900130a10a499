/*
 * Keeps a file cache in one folder of PCLStorage local storage, optionally narrowed to a subfolder
 * per user. InitAsync opens or creates the folder and must run first; MoveToSubFolderAsync and
 * MoveToRootFolder then choose the folder that every later read, write, delete and ResetAsync acts
 * on. Reads report a missing file or a failure as null or false, and writes swallow their errors,
 * so callers learn of a failure only by reading back. Whole-file writes coordinate through a
 * static dictionary keyed by file name and shared by every instance. ImageResizerHelper is a pure
 * size calculation.
 */
using PCLStorage;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Talreren.App.Core.PlatformSpecific
{
    public class GenericSaveAndLoad
    {
        public const string NetCacheFolderName = "Net";
        public const string LocalizationCacheFolderName = "Localization";
        /// <summary>
        /// Maps a file name to the Guid of the write holding it; it is keyed by name alone, so
        /// writes of the same name in different cache folders also wait on each other.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Guid> sLockedFiles;
        private IFolder rootCacheFolder;
        private IFolder userCacheFolder;
        private readonly string cacheFolderName;

        /// <summary>
        /// Compares the Name reported by AllServices.NetCache with the stored LocalSettings.UserId;
        /// an anonymous login never counts as invalid.
        /// </summary>
        public bool IsInvalid => AllServices.NetCache.Name != LocalSettings.UserId && !TalrerenInfo.AnonymousLogin;

        public string Name
        {
            get
            {
                // Falls back to the root folder when no current folder is set; before InitAsync
                // both are null, and reading this throws NullReferenceException.
                return userCacheFolder?.Name ?? rootCacheFolder.Name;
            }
        }

        public string Path => userCacheFolder.Path;

        static GenericSaveAndLoad()
        {
            sLockedFiles = new ConcurrentDictionary<string, Guid>();
        }

        public GenericSaveAndLoad(string cacheFolderName)
        {
            this.cacheFolderName = cacheFolderName;
        }

        public async Task InitAsync()
        {
            rootCacheFolder = userCacheFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync(cacheFolderName, CreationCollisionOption.OpenIfExists).ConfigureAwait(false);
        }

        public async Task<bool> MoveToSubFolderAsync(string folderName)
        {
            // Returns true when the subfolder already existed and false when it is created now;
            // either way, later file operations target it. Needs InitAsync first, because
            // rootCacheFolder is dereferenced outside any try.
            if (await rootCacheFolder.CheckExistsAsync(folderName).ConfigureAwait(false) == ExistenceCheckResult.FolderExists)
            {
                userCacheFolder = await rootCacheFolder.GetFolderAsync(folderName).ConfigureAwait(false);
                return true;
            }
            else
            {
                userCacheFolder = await rootCacheFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists).ConfigureAwait(false);
                return false;
            }
        }

        public void MoveToRootFolder()
        {
            userCacheFolder = rootCacheFolder;
        }

        public async Task ResetAsync()
        {
            try
            {
                // Deletes the current folder itself, not just its files, so at root level this
                // removes the whole cache. The field still points at the deleted folder
                // afterwards.
                await userCacheFolder.DeleteAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                AllServices.Logger.Warn("Failed to delete cache folder: " + exception);
                // Not much can be done if I cannot delete cache folder
            }
        }

        public async Task DeleteFileAsync(string filename)
        {
            try
            {
                // A missing file is a no-op, and any error is ignored.
                var file = await TryGetFileAsync(filename).ConfigureAwait(false);
                if (file != null)
                    await file.DeleteAsync().ConfigureAwait(false);
            }
            catch
            { }
        }

        public async Task<byte[]> ReadFileContentAsBytesAsync(string filename)
        {
            try
            {
                // The whole file is copied into memory; null means missing or failed, while an
                // empty array means an empty file.
                using var stream = await OpenForReadAsync(filename).ConfigureAwait(false);
                if (stream != null)
                {
                    using var memoryStream = new MemoryStream();
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch
            { }

            return null;
        }

        public async Task<string> ReadFileContentAsync(string filename)
        {
            try
            {
                var file = await TryGetFileAsync(filename).ConfigureAwait(false);
                if (file == null)
                    return null;

                return await file.ReadAllTextAsync().ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }

        public async Task CreateFileAsync(string filename)
        {
            var lockId = Guid.NewGuid();
            try
            {
                var attempts = 0;

                // Polls every 100 ms while another call holds this name; after 10 attempts, about
                // one second, it goes on without an entry of its own.
                while (!sLockedFiles.TryAdd(filename, lockId) && attempts < 10)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                    attempts++;
                }

                await userCacheFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).ConfigureAwait(false);
            }
            catch
            { }

            // Removes the entry only if it still holds this call's lockId, so a call that never
            // got the entry cannot release another call's hold.
            sLockedFiles.TryRemove(new System.Collections.Generic.KeyValuePair<string, Guid>(filename, lockId));
        }

        public async Task WriteFileContentAsync(string filename, string data)
        {
            var lockId = Guid.NewGuid();
            try
            {
                var attempts = 0;

                while (!sLockedFiles.TryAdd(filename, lockId) && attempts < 10)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                    attempts++;
                }

                // Any failure, including a null userCacheFolder before InitAsync, is swallowed, so
                // the caller cannot tell that a write failed.
                var file = await userCacheFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).ConfigureAwait(false);
                await file.WriteAllTextAsync(data).ConfigureAwait(false);
            }
            catch
            { }

            sLockedFiles.TryRemove(new System.Collections.Generic.KeyValuePair<string, Guid>(filename, lockId));
        }

        public async Task WriteFileContentAsync(string filename, byte[] data)
        {
            var lockId = Guid.NewGuid();
            try
            {
                var attempts = 0;

                while (!sLockedFiles.TryAdd(filename, lockId) && attempts < 10)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                    attempts++;
                }

                // Creates an empty file first because SaveData writes only into an existing file,
                // from its start and without truncating it; otherwise trailing bytes from a longer
                // old file would remain.
                await userCacheFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).ConfigureAwait(false);
                await SaveData(filename, data).ConfigureAwait(false);
            }
            catch
            { }

            sLockedFiles.TryRemove(new System.Collections.Generic.KeyValuePair<string, Guid>(filename, lockId));
        }

        public async Task<bool> FileExistsAsync(string filename)
        {
            // Guards use before InitAsync; every reader built on TryGetFileAsync then returns
            // null.
            if (userCacheFolder == null)
                return false;

            try
            {
                return await userCacheFolder.CheckExistsAsync(filename).ConfigureAwait(false) == ExistenceCheckResult.FileExists;
            }
            catch
            {
                return false;
            }
        }

        public async Task<Stream> OpenForReadAsync(string filename)
        {
            try
            {
                var file = await TryGetFileAsync(filename).ConfigureAwait(false);
                if (file == null)
                    return null;

                // The caller owns the returned stream and must dispose it.
                return await file.OpenAsync(PCLStorage.FileAccess.Read).ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }

        public async Task<Stream> OpenForWriteAsync(string filename)
        {
            try
            {
                // Replaces any existing file and, unlike the write methods above, takes no entry
                // in sLockedFiles.
                var file = await userCacheFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).ConfigureAwait(false);
                return await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }

        public async Task<string> GetFileFullPathAsync(string filename)
        {
            // This is not wrapped in try, so errors from fetching the file reach the caller,
            // though a missing file gives null.
            var file = await TryGetFileAsync(filename).ConfigureAwait(false);
            if (file == null)
                return null;
            return file.Path;
        }

        public async Task SaveData(string filename, byte[] data)
        {
            try
            {
                var file = await TryGetFileAsync(filename).ConfigureAwait(false);
                if (file == null)
                    return;

                using var stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).ConfigureAwait(false);
                using var writer = new BinaryWriter(stream);
                writer.Write(data);
            }
            catch
            { }
        }

        private async Task<IFile> TryGetFileAsync(string filename)
        {
            // The existence check and the fetch are two separate steps, so a file removed in
            // between makes GetFileAsync throw; callers other than GetFileFullPathAsync catch
            // that.
            var exists = await FileExistsAsync(filename).ConfigureAwait(false);
            if (!exists)
                return null;

            return await userCacheFolder.GetFileAsync(filename).ConfigureAwait(false);
        }
    }

    public static class ImageResizerHelper
    {
        /// <summary>
        /// Scales so the longer side equals maxPixels while keeping the aspect ratio; images
        /// already within the limit come back unchanged and are never enlarged. For example,
        /// maxPixels 1000 with 4000x3000 gives ratio 0.25 and 1000x750, and 3000x4000 scales by
        /// height to 750x1000. The int cast truncates fractional pixels.
        /// </summary>
        public static System.Drawing.Size GetSize(int maxPixels, int originalWidth, int originalHeight)
        {
            if (originalWidth <= maxPixels && originalHeight <= maxPixels)
                return new System.Drawing.Size(originalWidth, originalHeight);

            double ratio;
            if (originalWidth > originalHeight)
            {
                ratio = maxPixels / (double)originalWidth;
            }
            else
            {
                ratio = maxPixels / (double)originalHeight;
            }

            return new System.Drawing.Size((int)(originalWidth * ratio), (int)(originalHeight * ratio));
        }
    }
}
