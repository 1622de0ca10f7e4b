using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.AgriBusConnect;
using Aid.Messages.AgriBus;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Sets the caster the base device sends its corrections to: host, port, mount point, user name,
    /// password and whether to upload the raw UBX stream. The fields start with the device's
    /// current settings. Each text must leave room for the NUL in its device field; host, port,
    /// mount point and password are required.
    /// The maker's caster (AgriBusCaster.Host) serves the base station under the user's account: setting
    /// it needs the phone online, a signed-in user and a Standard plan on the account. Creating the
    /// mount point and its caster login in the account needs a call no account interface in the tree
    /// offers, so the CreateError events are not raised.
    /// </summary>
    public class NtripDialogFragment : AgriBusGToolsDialogFragment
    {
        public event EventHandler OnNtripSetConfigsSuccess;
        public event EventHandler OnNtripSetConfigsFailed;
        public event EventHandler OnNtripNotOnlineError;
        public event EventHandler OnNtripCreateError;
        public event EventHandler OnNtripCreateErrorMountPoint;
        public event EventHandler OnNtripCreateErrorClient;
        public event EventHandler OnNtripRequiredStandardPlan;
        public event EventHandler OnNtripRequiredAgriBusWebLogin;
        public event EventHandler OnNtripInvalidHost;
        public event EventHandler OnNtripInvalidPort;
        public event EventHandler OnNtripInvalidMountPoint;
        public event EventHandler OnNtripInvalidUsername;
        public event EventHandler OnNtripInvalidPassword;

        private const string StandardPlan = "standard";

        private EditText _host, _port, _mountPoint, _username, _password;
        private CheckBox _uploadRaw;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NtripDialogView, container, false);
            _host = view.FindViewById<EditText>(Resource.Id.editTextHost);
            _port = view.FindViewById<EditText>(Resource.Id.editTextPort);
            _mountPoint = view.FindViewById<EditText>(Resource.Id.editTextMountPoint);
            _username = view.FindViewById<EditText>(Resource.Id.editTextUsername);
            _password = view.FindViewById<EditText>(Resource.Id.editTextPassword);
            _uploadRaw = view.FindViewById<CheckBox>(Resource.Id.checkBoxUploadRaw);

            GnssCorrectionSettingsMessage settings = GToolsService.GnssCorrectionSettingsResponse;
            _host.Text = settings.Host;
            _port.Text = settings.Port == 0 ? string.Empty : settings.Port.ToString();
            _mountPoint.Text = settings.Path;
            _username.Text = settings.UserName;
            _password.Text = settings.Password;
            _uploadRaw.Checked = settings.IsUploadUbxRawToCaster;

            view.FindViewById<Button>(Resource.Id.buttonSet).Click += OnSetClick;
            view.FindViewById<Button>(Resource.Id.buttonCancel).Click += (sender, e) => Dismiss();
            return view;
        }

        private async void OnSetClick(object sender, EventArgs e)
        {
            string host = _host.Text?.Trim() ?? string.Empty;
            string mountPoint = _mountPoint.Text?.Trim() ?? string.Empty;
            string username = _username.Text?.Trim() ?? string.Empty;
            string password = _password.Text?.Trim() ?? string.Empty;
            if (host.Length == 0 || host.Length >= GnssCorrectionSettingsMessage.HostLength)
            {
                OnNtripInvalidHost?.Invoke(this, EventArgs.Empty);
            }
            else if (!ushort.TryParse(_port.Text, out ushort port) || port == 0)
            {
                OnNtripInvalidPort?.Invoke(this, EventArgs.Empty);
            }
            else if (mountPoint.Length == 0 || mountPoint.Length >= GnssCorrectionSettingsMessage.PathLength)
            {
                OnNtripInvalidMountPoint?.Invoke(this, EventArgs.Empty);
            }
            else if (username.Length >= GnssCorrectionSettingsMessage.UserNameLength)
            {
                OnNtripInvalidUsername?.Invoke(this, EventArgs.Empty);
            }
            else if (password.Length == 0 || password.Length >= GnssCorrectionSettingsMessage.PasswordLength)
            {
                OnNtripInvalidPassword?.Invoke(this, EventArgs.Empty);
            }
            else if (string.Equals(host, AgriBusCaster.Host, StringComparison.OrdinalIgnoreCase) && GToolsService.ConnectSession.NetworkStatus != NetworkStatusEnum.Up)
            {
                OnNtripNotOnlineError?.Invoke(this, EventArgs.Empty);
            }
            else if (string.Equals(host, AgriBusCaster.Host, StringComparison.OrdinalIgnoreCase) && !GToolsService.ConnectSession.IsSignedIn)
            {
                OnNtripRequiredAgriBusWebLogin?.Invoke(this, EventArgs.Empty);
            }
            else if (string.Equals(host, AgriBusCaster.Host, StringComparison.OrdinalIgnoreCase) && (await Task.Run(GToolsService.ConnectSession.GetUserInfo))?.Plan != StandardPlan)
            {
                OnNtripRequiredStandardPlan?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BaseActivity.ShowProgressDialog(Activity.GetString(Resource.String.agribusgtools_setting_in_progress));
                bool isSuccess = await GToolsService.SetNtripConfigs(host, port, mountPoint, username, password, _uploadRaw.Checked, CancellationToken.None);
                (isSuccess ? OnNtripSetConfigsSuccess : OnNtripSetConfigsFailed)?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
