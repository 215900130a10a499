// Stand-in for Xamarin.Essentials (served only as a throwing reference build): the device folder and its cache folder.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class DeviceFolder
    {
        // The device folder is given by the host (TALREREN_DEVICE_DIR); a "device" folder in the
        // current directory otherwise.
        public static string GetPath(string name)
        {
            var device = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR");
            if (string.IsNullOrEmpty(device))
                device = Path.Combine(Environment.CurrentDirectory, "device");
            return Path.Combine(Path.GetFullPath(device), name);
        }
    }

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var path = DeviceFolder.GetPath("cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
