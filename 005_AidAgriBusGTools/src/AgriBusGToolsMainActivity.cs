/*
 * Shows each bonded Bluetooth device whose name marks it as a G2 or GMiniR as a button, and starts
 * the service's Bluetooth SPP link to the one tapped while a connecting progress dialog shows.
 * OnCreate registers this screen with the application and reads the requested device address from
 * the starting intent. Each OnResume asks the service to enable Bluetooth and rebuilds the list,
 * and OnPause cancels that request. Rebuilding the list also tells the service whether the adapter
 * is enabled.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Bluetooth;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Lists the bonded G2 and GMiniR devices and connects to the one tapped; the link handler
    /// opens the settings screen once connected. Started with DeviceName/DeviceAddress extras (by
    /// the deep link), it connects to that device directly.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class AgriBusGToolsMainActivity : AgriBusGToolsBaseActivity
    {
        private LinearLayout LinearLayoutDevices { get; set; }
        private TextView TextViewNoDevice { get; set; }
        private string RequestedDeviceAddress { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_agribusgtools_main);
            // Registering here lets code that holds the application reach this screen.
            GToolsApplication.GToolsMainActivity = this;

            LinearLayoutDevices = FindViewById<LinearLayout>(Resource.Id.linearLayoutDevices);
            TextViewNoDevice = FindViewById<TextView>(Resource.Id.textViewNoDevice);
            // This is null when the screen starts without the extra, and then ShowBondedDevices
            // never connects on its own.
            RequestedDeviceAddress = Intent?.GetStringExtra("DeviceAddress");
        }

        protected override void OnResume()
        {
            base.OnResume();
            GToolsService.RequestEnableBluetooth(this);
            ShowBondedDevices();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // This withdraws the enable request made in OnResume.
            GToolsService.CancelEnableBluetooth();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 2 && resultCode == Result.Ok)
            {
                ShowBondedDevices();
            }
        }

        /// <summary>
        /// The list is empty while Bluetooth is off. A device named by the starting intent is
        /// connected once, as soon as it is listed.
        /// </summary>
        private void ShowBondedDevices()
        {
            BluetoothAdapter adapter = BluetoothUtil.GetBluetoothAdapter(this);
            // A missing adapter and a disabled one both record false.
            GToolsService.IsBluetoothAvailable = adapter?.IsEnabled == true;

            LinearLayoutDevices.RemoveAllViews();
            // Only devices that GetProduct recognises are listed. With no adapter the list is
            // empty, so the no-device text shows.
            var devices = adapter?.BondedDevices.Where(d => GetProduct(d.Name) != AgriBusProduct.none).ToList() ?? new();
            foreach (BluetoothDevice device in devices)
            {
                var button = (Button)LayoutInflater.From(this).Inflate(Resource.Layout.item_device, LinearLayoutDevices, false);
                button.Text = device.Name;
                // Each lambda keeps its own device, because C# gives a foreach variable a fresh
                // copy on each iteration.
                button.Click += (sender, e) => Connect(device);
                LinearLayoutDevices.AddView(button);
            }
            TextViewNoDevice.Visibility = devices.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            if (devices.Find(d => d.Address == RequestedDeviceAddress) is { } requested)
            {
                // The address is cleared before connecting, so later resumes that rebuild the list
                // do not connect to it again.
                RequestedDeviceAddress = null;
                Connect(requested);
            }
        }

        private void Connect(BluetoothDevice device)
        {
            ShowProgressDialog(string.Format(GetString(Resource.String.agribusgtools_main_connecting), device.Name));
            GToolsService.StartBluetoothSpp(GetProduct(device.Name), device);
        }

        /// <summary>
        /// The product is chosen by name prefix, and G2 is checked first, so a name matching both
        /// prefixes counts as G2. Any other name gives none, and that device is left off the list.
        /// </summary>
        private static AgriBusProduct GetProduct(string deviceName)
        {
            if (BluetoothPrefix.IsG2Series(deviceName))
            {
                return AgriBusProduct.g2;
            }
            if (BluetoothPrefix.IsGMiniRSeries(deviceName))
            {
                return AgriBusProduct.gminir;
            }
            return AgriBusProduct.none;
        }
    }
}
