/*
 * Fills a dialog's text views from the service's GNSS properties, the UBX NAV-PVT message and one
 * UBX NAV-SAT message per antenna. OnCreateView shows the values held when the dialog opens.
 * UpdateStatus can be called again with newer messages, but only after the view has been inflated,
 * because it writes into _view.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Helper;
using Aid.Messages.AgriBus;
using Aid.Navigation;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// The receiver's fix, satellites in use, HDOP, position and carrier solution, and the
    /// satellites each antenna sees (id:C/N0); the settings screen refreshes it every second.
    /// </summary>
    public class GnssStatusDialogFragment : AgriBusGToolsDialogFragment
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.GnssStatusDialogView, container, false);
            _view.FindViewById<Button>(Resource.Id.buttonOk).Click += (sender, e) => Dismiss();
            UpdateStatus(GToolsService.Gnss1Properties, GToolsService.UbxNavPvtMessage, GToolsService.UbxNavSatMessageGnss1, GToolsService.UbxNavSatMessageGnss2);
            return _view;
        }

        public void UpdateStatus(GnssProperties gnss, UbxNavPvtMessage pvt, UbxNavSatMessage satGnss1, UbxNavSatMessage satGnss2)
        {
            _view.SetTextViewText(Resource.Id.textViewGnssFix, gnss.GnssStatus.ToString());
            _view.SetTextViewText(Resource.Id.textViewGnssSats, gnss.NumOfSats.ToString());
            // HDOP is shown with one decimal (1.34 gives 1.3), and latitude and longitude with
            // seven.
            _view.SetTextViewText(Resource.Id.textViewGnssHdop, gnss.Hdop.ToString("0.0"));
            _view.SetTextViewText(Resource.Id.textViewGnssPosition, $"{gnss.LatLonPoint.Lat:0.0000000} {gnss.LatLonPoint.Lon:0.0000000}");
            _view.SetTextViewText(Resource.Id.textViewGnssCarrier, pvt.CarrierPhaseRangeSolutionStatus.ToString());
            _view.SetTextViewText(Resource.Id.textViewGnss1Satellites, Satellites(satGnss1));
            _view.SetTextViewText(Resource.Id.textViewGnss2Satellites, Satellites(satGnss2));
        }

        /// <summary>
        /// Invalid entries are dropped, and each valid satellite becomes id:C/N0 joined by spaces,
        /// for example "5:42 12:38". An empty or all-invalid SatInfo gives an empty string.
        /// </summary>
        private static string Satellites(UbxNavSatMessage sat) =>
            string.Join(" ", sat.SatInfo.Where(s => s.IsValid).Select(s => $"{s.SatelliteId}:{s.CarrerToNoiseRatio}"));
    }
}
