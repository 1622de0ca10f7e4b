// Stand-in for Microsoft.AppCenter (Crashes, Analytics, Distribute; not served here): an error report is written
// to stderr instead of being sent to the crash service.
namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string>? properties = null, params ErrorAttachmentLog[] attachments) =>
            Console.Error.WriteLine($"AppCenter error report: {exception}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>Named only by a `using` (CheckMyBaseStationStatus.cs); no member is called.</summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Distribute
{
    /// <summary>Named only by a `using` (CheckMyBaseStationStatus.cs); no member is called.</summary>
    public static class Distribute
    {
    }
}
