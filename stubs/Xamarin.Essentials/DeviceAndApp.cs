// Stand-in for Xamarin.Essentials (its served build throws off a phone): VersionTracking, AppInfo
// and DeviceInfo, answered from this machine. The version is the app assembly's (ValtaVik among the
// loaded assemblies, else the entry assembly); the device's platform and idiom are what the running
// Xamarin.Forms platform reports.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }

    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "ValtaVik")
                          ?? Assembly.GetEntryAssembly();
                return app?.GetName().Version?.ToString() ?? "1.0.0.0";
            }
        }
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => ReadDmi("sys_vendor") ?? "Unknown";

        public static string Model => ReadDmi("product_name") ?? Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DeviceIdiom Idiom =>
            new DeviceIdiom(Device.Idiom == TargetIdiom.Unsupported ? "Unknown" : Device.Idiom.ToString());

        public static DevicePlatform Platform
        {
            get
            {
                try
                {
                    return new DevicePlatform(Device.RuntimePlatform);
                }
                catch (InvalidOperationException)
                {
                    // No Xamarin.Forms platform is running.
                    return new DevicePlatform("Unknown");
                }
            }
        }

        static string ReadDmi(string name)
        {
            try
            {
                var text = File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
                return text.Length == 0 ? null : text;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public readonly struct DeviceIdiom
    {
        readonly string _name;

        internal DeviceIdiom(string name) => _name = name;

        public override string ToString() => _name ?? "Unknown";
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        internal DevicePlatform(string name) => _name = name;

        /// <summary>
        /// Only three named platforms exist here, unlike Xamarin.Essentials, which also defines
        /// others such as Unknown and macOS.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "Unknown";
    }
}
