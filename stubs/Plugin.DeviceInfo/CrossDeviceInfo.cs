// Stand-in for Plugin.DeviceInfo (not served): the device facts the app sends to its server.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    /// <summary>
    /// The id is made once and kept in the device folder (TALREREN_DEVICE_DIR, else ./device);
    /// the host sets the model, platform, version and screen.
    /// </summary>
    public class DeviceInfoImplementation
    {
        public string Id
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "device");
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, "device_id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file);
            }
        }

        public string Model { get; set; } = Environment.MachineName;
        public string Platform { get; set; } = "Android";
        public string Version { get; set; } = Environment.OSVersion.Version.ToString();
        public int ScreenWidth { get; set; } = 1080;
        public int ScreenHeight { get; set; } = 1920;
    }
}
