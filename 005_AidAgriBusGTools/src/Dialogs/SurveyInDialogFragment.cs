using System.Globalization;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Messages.AgriBus;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Starts the base's survey-in (minimum duration in s, accuracy limit in mm) or fixes the base at
    /// a position (latitude and longitude in degrees, height in m, accuracy in mm). Blank fields
    /// count as 0; a field that is not a number fails the setting.
    /// </summary>
    public class SurveyInDialogFragment : AgriBusGToolsDialogFragment
    {
        public event EventHandler OnSurveyInSetSuccess;
        public event EventHandler OnSurveyInSetFailed;

        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.SurveyInDialogView, container, false);
            _view.FindViewById<Button>(Resource.Id.buttonSurveyIn).Click += (sender, e) => SetSurveyIn(DeviceSurveyInModeEnum.SurveyIn);
            _view.FindViewById<Button>(Resource.Id.buttonFix).Click += (sender, e) => SetSurveyIn(DeviceSurveyInModeEnum.Fix);
            _view.FindViewById<Button>(Resource.Id.buttonCancel).Click += (sender, e) => Dismiss();
            return _view;
        }

        private double Number(int id)
        {
            string text = _view.FindViewById<EditText>(id).Text;
            return string.IsNullOrWhiteSpace(text) ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }

        private async void SetSurveyIn(DeviceSurveyInModeEnum mode)
        {
            bool isSuccess = false;
            try
            {
                uint minDur = (uint)Number(Resource.Id.editTextSvinMinDur);
                // The device takes the accuracy limit in 0.1 mm.
                uint accLimit = (uint)(Number(Resource.Id.editTextSvinAccLimit) * 10);
                double lat = Number(Resource.Id.editTextLat), lon = Number(Resource.Id.editTextLon);
                double height = Number(Resource.Id.editTextHeight), acc = Number(Resource.Id.editTextAcc);
                BaseActivity.ShowProgressDialog(Activity.GetString(Resource.String.agribusgtools_setting_in_progress));
                isSuccess = await GToolsService.SetSurveyIn(mode, minDur, accLimit, lat, lon, height, acc, CancellationToken.None);
            }
            catch (FormatException)
            {
            }
            (isSuccess ? OnSurveyInSetSuccess : OnSurveyInSetFailed)?.Invoke(this, EventArgs.Empty);
        }
    }
}
