// Stands in for Xamarin.Essentials' DeviceInfo, DeviceDisplay and AppInfo: plain values of an Android phone running TalvoTia.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android 13 in this stub; the real DeviceInfo reports the device the app runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version { get; } = new Version(13, 0);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        // In pixels, as on the device.
        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // A 360 x 640 layout-unit screen at density 3.
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3);
    }

    public static class AppInfo
    {
        /// <summary>
        /// A fixed name in this stub; the real AppInfo reads it from the installed app.
        /// </summary>
        public static string Name => "TalvoTia";
    }
}
