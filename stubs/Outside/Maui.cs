// Stand-in for the MAUI Essentials AppInfo, DeviceInfo and Connectivity (Microsoft.Maui.Essentials is served but
// throws NotImplementedInReferenceAssemblyException on plain net10.0). Values describe the running program and machine.
using System.Net.NetworkInformation;
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel
{
    public static class AppInfo
    {
        private static AssemblyName App => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();
        public static string Name => App.Name ?? "app";
        public static string VersionString => App.Version?.ToString(3) ?? "1.0.0";
    }
}

namespace Microsoft.Maui.Devices
{
    public static class DeviceInfo
    {
        public static string Model => "StandInPhone";
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Internet = 4,
    }

    public static class Connectivity
    {
        /// <summary>Internet while the machine has a network interface up (loopback aside), else None.</summary>
        public static NetworkAccess NetworkAccess => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
