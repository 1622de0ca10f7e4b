/*
 * Returns the Bluetooth adapter. Below Android 12 (API S) it uses the static default adapter; from
 * S on it uses the BluetoothManager system service, and returns null if that service is
 * unavailable.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace Bluetooth
{
    public static class BluetoothUtil
    {
        public static BluetoothAdapter? GetBluetoothAdapter(ContextWrapper context)
        {
            if ((int)Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.S)
            {
                return BluetoothAdapter.DefaultAdapter;
            }

            var manager = (BluetoothManager?)context.GetSystemService(Context.BluetoothService);
            return manager?.Adapter;
        }
    }
}
