// Stand-in for Xamarin.Essentials' DeviceInfo (the served package throws on plain net10.0): the older name of the
// MAUI DeviceInfo, so it answers as the MAUI stand-in in Maui.cs does.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => Microsoft.Maui.Devices.DeviceInfo.Model;
        public static string VersionString => Microsoft.Maui.Devices.DeviceInfo.VersionString;
    }
}
