/*
 * Shows the service's device name and serial number as they are when the view is created; OK
 * dismisses the dialog.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Helper;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// The connected device's name and serial number.
    /// </summary>
    public class SerialNumberDialogFragment : AgriBusGToolsDialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SerialNumberDialogView, container, false);
            // The values are read once, so the dialog does not change if the service's values
            // change while it is open.
            view.SetTextViewText(Resource.Id.textViewDeviceName, GToolsService.DeviceName);
            view.SetTextViewText(Resource.Id.textViewSerialNumber, GToolsService.DeviceSerialNumber);
            view.FindViewById<Button>(Resource.Id.buttonOk).Click += (sender, e) => Dismiss();
            return view;
        }
    }
}
