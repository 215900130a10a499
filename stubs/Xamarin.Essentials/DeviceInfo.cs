// Stand-in for Xamarin.Essentials (served only as a throwing reference build): the platform the app runs on, read from Xamarin.Forms.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unknown is the only platform value this stub names; Xamarin.Essentials also offers Android,
    /// iOS and the other platforms as static properties.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        internal static DevicePlatform Create(string name)
        {
            return string.IsNullOrEmpty(name) ? Unknown : new DevicePlatform(name);
        }

        public bool Equals(DevicePlatform other)
        {
            return string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return name ?? "Unknown";
        }

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }
    }

    public static class DeviceInfo
    {
        // The platform is the one Xamarin.Forms was started on (Forms.Init sets it); Unknown before that.
        public static DevicePlatform Platform
        {
            get
            {
                try
                {
                    return DevicePlatform.Create(Device.PlatformServices?.RuntimePlatform);
                }
                catch (InvalidOperationException)
                {
                    return DevicePlatform.Unknown;
                }
            }
        }
    }
}
