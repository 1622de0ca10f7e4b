/*
 * Shows one button per RTK mode. A tap shows the base screen's progress dialog, sends that mode
 * through the service, and raises the success or the failed event.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Messages.AgriBus;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Sets the device's RTK mode: rover, base or mobile base.
    /// </summary>
    public class ModeDialogFragment : AgriBusGToolsDialogFragment
    {
        public event EventHandler OnModeSetSuccess;
        public event EventHandler OnModeSetFailed;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ModeDialogView, container, false);
            view.FindViewById<Button>(Resource.Id.buttonRover).Click += (sender, e) => SetMode(DeviceModeEnum.Rover);
            view.FindViewById<Button>(Resource.Id.buttonBase).Click += (sender, e) => SetMode(DeviceModeEnum.Base);
            view.FindViewById<Button>(Resource.Id.buttonMobileBase).Click += (sender, e) => SetMode(DeviceModeEnum.MOBILE_BASE);
            view.FindViewById<Button>(Resource.Id.buttonCancel).Click += (sender, e) => Dismiss();
            return view;
        }

        /// <summary>
        /// Neither this dialog nor the progress dialog is dismissed here. The
        /// CancellationToken.None passed below means the request cannot be cancelled.
        /// </summary>
        private async void SetMode(DeviceModeEnum mode)
        {
            BaseActivity.ShowProgressDialog(Activity.GetString(Resource.String.agribusgtools_setting_in_progress));
            // The mode buttons stay enabled while this awaits, so another tap sends another
            // request.
            bool isSuccess = await GToolsService.SetRtkMode(mode, CancellationToken.None);
            (isSuccess ? OnModeSetSuccess : OnModeSetFailed)?.Invoke(this, EventArgs.Empty);
        }
    }
}
