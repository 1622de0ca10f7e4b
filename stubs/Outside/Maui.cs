// Stand-in for the MAUI Essentials AppInfo and DeviceInfo (Microsoft.Maui.Essentials is served but throws
// NotImplementedInReferenceAssemblyException on plain net10.0). Values describe the running program and machine.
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
