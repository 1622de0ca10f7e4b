/*
 * Shows the device's IMSI and IMEI in a title-less dialog with an OK button that closes it.
 * OnCreate takes the service from the host application, and OnCreateView then reads both
 * identifiers from that service.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

using Aid.Helper;


namespace Aid.AgriBusGTools
{
    public class CellularStatusDialogFragment : DialogFragment
    {
        /// <summary>
        /// Stays null when the host activity's application is not an AgriBusGToolsApplication.
        /// </summary>
        private AgriBusGToolsService GToolsService;

        public CellularStatusDialogFragment ()
        {
        }

        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            if (Activity is Android.App.Activity activity && activity.Application is AgriBusGToolsApplication app)
            {
                GToolsService = app.GToolsService;
            }

            // DialogFragment applies the style only if it is set before the dialog is created, so
            // this belongs in OnCreate.
            SetStyle (StyleNoTitle, Resource.Style.Theme_AgriBusConnect);
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
                                           Bundle savedInstanceState)
        {
            var view = inflater.Inflate (Resource.Layout.CellularStatusDialogView, container, false);

            if (view == null)
            {
                return null;
            }
            var okButton = view.FindViewById<Button> (Resource.Id.okCellularButton);
            if (okButton != null)
            {
                okButton.Click += (object sender, EventArgs e) => 
                                  {
                                      Dismiss();
                                  };
            }

            // With no service, the null-conditional passes null for both identifiers instead of
            // throwing.
            view.SetTextViewText (Resource.Id.imsiText, GToolsService?.DeviceImsi);
            view.SetTextViewText (Resource.Id.imeiText, GToolsService?.DeviceImei);

            return view;
        }
    }
}
