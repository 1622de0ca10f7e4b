using Android.Widget;
using AndroidX.AppCompat.App;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Base of the app's screens: the app and its service, alerts, a progress dialog and toasts.
    /// Each can be called from any thread.
    /// </summary>
    public class AgriBusGToolsBaseActivity : AppCompatActivity
    {
        private AlertDialog ProgressDialog { get; set; }

        public AgriBusGToolsApplication GToolsApplication => (AgriBusGToolsApplication)Application;

        public AgriBusGToolsService GToolsService => GToolsApplication.GToolsService;

        public void ShowAlertDialog(string message)
        {
            RunOnUiThread(() => new AlertDialog.Builder(this)
                .SetMessage(message)
                .SetPositiveButton(GetString(Resource.String.agribusgtools_ok), null)
                .Show());
        }

        /// <summary>
        /// Shows a message that stays until DismissProgressDialog; only one is shown at a time.
        /// </summary>
        public void ShowProgressDialog(string message)
        {
            RunOnUiThread(() =>
            {
                ProgressDialog?.Dismiss();
                ProgressDialog = new AlertDialog.Builder(this).SetMessage(message).SetCancelable(false).Show();
            });
        }

        public void DismissProgressDialog()
        {
            RunOnUiThread(() =>
            {
                ProgressDialog?.Dismiss();
                ProgressDialog = null;
            });
        }

        public void ShowCustomToast(string message, ToastLength length)
        {
            RunOnUiThread(() => Toast.MakeText(this, message, length).Show());
        }
    }
}
