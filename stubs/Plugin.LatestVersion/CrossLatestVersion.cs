// Stand-in for Plugin.LatestVersion (not served): the app store; latest version = the one device/latest-version.txt names, else the installed one.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }

        string CountryCode { get; set; }

        Task<string> GetLatestVersionNumber();

        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        private static int storeOpenRequests;

        // The version of the installed app.
        public static string InstalledVersion { get; set; } = "1.0.0";

        // How many times the app asked to open its store page; opening the store does nothing more.
        public static int StoreOpenRequests => storeOpenRequests;

        public static ILatestVersion Current { get; } = new StoreLatestVersion();

        private class StoreLatestVersion : ILatestVersion
        {
            public string InstalledVersionNumber => InstalledVersion;

            public string CountryCode { get; set; }

            public Task<string> GetLatestVersionNumber()
            {
                // The device folder is TALREREN_DEVICE_DIR, else "device" under the current directory.
                var folder = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Directory.GetCurrentDirectory(), "device");
                }
                var file = Path.Combine(folder, "latest-version.txt");
                var latest = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                return Task.FromResult(string.IsNullOrEmpty(latest) ? InstalledVersion : latest);
            }

            public Task OpenAppInStore()
            {
                Interlocked.Increment(ref storeOpenRequests);
                return Task.CompletedTask;
            }
        }
    }
}
