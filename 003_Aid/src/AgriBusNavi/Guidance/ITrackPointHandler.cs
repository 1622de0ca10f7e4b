/*
 * Handler whose method matches the event-handler signature for appended track points.
 */
namespace Aid.AgriBusNavi.Guidance
{
    public interface ITrackPointHandler
    {
        void OnAppendTrackPoint(object sender, TrackPointAddedEventArgs e);
    }
}
