// Stand-in for Xamarin.Essentials (served only as a throwing reference build): opening a file, recorded for the host.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        // What the app asked to open, oldest first, so the host can show "opened X".
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(OpenFileRequest request)
        {
            lock (Opened)
            {
                Opened.Add(request.File.FullPath);
            }
            return Task.CompletedTask;
        }
    }
}
