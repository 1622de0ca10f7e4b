// Stand-in for the MAUI Essentials AppInfo, DeviceInfo and Connectivity (Microsoft.Maui.Essentials is served but
// throws NotImplementedInReferenceAssemblyException on plain net10.0). Values describe the running program and machine;
// the phone's network can be switched off with PHONE_NETWORK=off (on: online).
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
        /// <summary>PHONE_NETWORK on|off, read on each call; unset: Internet while the machine has a network interface up (loopback aside).</summary>
        public static NetworkAccess NetworkAccess => Environment.GetEnvironmentVariable("PHONE_NETWORK") switch
        {
            "off" => NetworkAccess.None,
            "on" => NetworkAccess.Internet,
            _ => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None,
        };
    }
}
