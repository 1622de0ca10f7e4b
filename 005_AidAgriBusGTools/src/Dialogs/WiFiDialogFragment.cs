/*
 * Lets the user pick or type the WiFi network the device should join and sends the SSID and
 * password to it. OnCreateView inflates the layout, prefills the SSID from
 * GToolsService.WiFiConfigsResponse and wires the two buttons. SetSsid fills the network list from
 * search replies, and a tap on a list entry copies its name into the SSID field. OnSetClick checks
 * the fields and raises exactly one of the events: either the first check that fails, or success
 * or failure after GToolsService.SetWiFiConfigs returns. SetSsid uses _networks and Activity, so
 * it works only after OnCreateView has run.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Aid.Messages.AgriBus;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Sets the WiFi network the device (GMiniR) joins: the networks its search found are listed
    /// (tapping one fills the SSID), then SSID and password are checked and sent.
    /// </summary>
    public class WiFiDialogFragment : AgriBusGToolsDialogFragment
    {
        /// <summary>
        /// The device's SSID and password fields are 32 bytes; a WPA password has at least 8
        /// characters.
        /// </summary>
        private const int SSID_MAX_LENGTH = 32;
        private const int PASSWORD_MIN_LENGTH = 8;
        private const int PASSWORD_MAX_LENGTH = 32;

        /// <summary>
        /// Each handler gets this dialog as sender and EventArgs.Empty; no event carries the reason
        /// or the values entered.
        /// </summary>
        public event EventHandler OnWiFiSetConfigsSuccess;
        public event EventHandler OnWiFiSetConfigsFailed;
        public event EventHandler OnWiFiNoSSID;
        public event EventHandler OnWiFiNoPassword;
        public event EventHandler OnWiFiSsidTooLong;
        public event EventHandler OnWiFiSsidTooShort;
        public event EventHandler OnWiFiPasswordTooLong;
        public event EventHandler OnWiFiPasswordTooShort;

        /// <summary>
        /// Filled by SetSsid and never cleared here, so a name already shown from an earlier search
        /// reply is not added again.
        /// </summary>
        public List<string> WiFiNetworks { get; } = new List<string>();

        private LinearLayout _networks;
        private EditText _ssid;
        private EditText _password;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.WiFiDialogView, container, false);
            _networks = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutNetworks);
            _ssid = view.FindViewById<EditText>(Resource.Id.editTextSsid);
            _password = view.FindViewById<EditText>(Resource.Id.editTextPassword);
            // Prefills with the SSID the device last reported; the password field starts empty.
            _ssid.Text = GToolsService.WiFiConfigsResponse.SSID;
            view.FindViewById<Button>(Resource.Id.buttonSet).Click += OnSetClick;
            view.FindViewById<Button>(Resource.Id.buttonCancel).Click += (sender, e) => Dismiss();
            return view;
        }

        /// <summary>
        /// Lists the networks of a search reply, each once.
        /// </summary>
        public void SetSsid(WiFiSearchMessage wiFiSearchMessage)
        {
            // Only the first ApNum access points of the reply are read, and Take stops early if
            // the array is shorter.
            foreach (var accessPoint in wiFiSearchMessage.AccessPoints.Take(wiFiSearchMessage.ApNum))
            {
                string ssid = accessPoint.SSID;
                // Hidden networks with an empty name and names already listed are skipped.
                if (ssid.Length == 0 || WiFiNetworks.Contains(ssid))
                {
                    continue;
                }
                WiFiNetworks.Add(ssid);
                var button = (Button)LayoutInflater.From(Activity).Inflate(Resource.Layout.item_network, _networks, false);
                button.Text = ssid;
                // The lambda captures this iteration's own ssid, so each button writes its own
                // name into the field.
                button.Click += (sender, e) => _ssid.Text = ssid;
                _networks.AddView(button);
            }
        }

        private async void OnSetClick(object sender, EventArgs e)
        {
            // A null Text becomes empty, so the length checks below see zero instead of throwing.
            string ssid = _ssid.Text ?? string.Empty;
            string password = _password.Text ?? string.Empty;
            // Checks run in this order and stop at the first failure; for example, an empty SSID
            // together with a 3-character password raises only OnWiFiNoSSID.
            if (ssid.Length == 0)
            {
                OnWiFiNoSSID?.Invoke(this, EventArgs.Empty);
            }
            else if (ssid.Length > SSID_MAX_LENGTH)
            {
                OnWiFiSsidTooLong?.Invoke(this, EventArgs.Empty);
            }
            else if (password.Length == 0)
            {
                OnWiFiNoPassword?.Invoke(this, EventArgs.Empty);
            }
            else if (password.Length < PASSWORD_MIN_LENGTH)
            {
                OnWiFiPasswordTooShort?.Invoke(this, EventArgs.Empty);
            }
            else if (password.Length > PASSWORD_MAX_LENGTH)
            {
                OnWiFiPasswordTooLong?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BaseActivity.ShowProgressDialog(Activity.GetString(Resource.String.agribusgtools_setting_in_progress));
                // The await has no cancellation, and its bool result selects which of the two
                // result events is raised.
                bool isSuccess = await GToolsService.SetWiFiConfigs(ssid, password, CancellationToken.None);
                (isSuccess ? OnWiFiSetConfigsSuccess : OnWiFiSetConfigsFailed)?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
