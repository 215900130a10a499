/*
 * Reads the device and app details the requests send, each fresh from the platform on every
 * access.
 */
using Plugin.DeviceInfo;
using Xamarin.Essentials;

namespace Talreren.App.Core.PlatformSpecific
{
    /// <summary>
    /// What the requests tell the server about the device.
    /// </summary>
    public static class CustomDeviceInfo
    {
        /// <summary>
        /// True only for full internet access, not for local or limited access.
        /// </summary>
        public static bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        public static string DeviceId => CrossDeviceInfo.Current.Id;
        public static string Device => CrossDeviceInfo.Current.Model;
        public static string OperatingSystem => CrossDeviceInfo.Current.Platform;
        public static string OperatingSystemVersion => CrossDeviceInfo.Current.Version;
        public static string AppVersion => AppInfo.VersionString;
        /// <summary>
        /// Example: a width of 1080 and a height of 1920 give "1080x1920".
        /// </summary>
        public static string Resolution => CrossDeviceInfo.Current.ScreenWidth + "x" + CrossDeviceInfo.Current.ScreenHeight;
    }
}
