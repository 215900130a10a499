// Stand-in for Xamarin.Essentials (served only as a throwing reference build): the photo picker.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The camera and the gallery: the photo is the image file the host offers (NextPhotoPath);
    /// without one the user cancelled.
    /// </summary>
    public static class MediaPicker
    {
        public static string NextPhotoPath { get; set; }

        public static Task<FileResult> CapturePhotoAsync() => Task.FromResult(Take());

        public static Task<FileResult> PickPhotoAsync() => Task.FromResult(Take());

        static FileResult Take()
        {
            var path = NextPhotoPath;
            NextPhotoPath = null;
            return path != null && File.Exists(path) ? new FileResult(path) : null;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
