/*
 * Classifies a Bluetooth device by checking whether its advertised name starts with one of several
 * fixed prefixes, one per device family. A null or empty name never matches. The series checks
 * combine the single-family checks. IsAgriBusDevice accepts the G2 series, the GMini-R series and
 * GMini, and IsTelvoViaDevice returns the same answer.
 */
namespace Bluetooth
{
    public static class BluetoothPrefix
    {
        private const string BT_DEVICE_PREFIX_GPLUS = "AGBGP-BT-";
        private const string BT_DEVICE_PREFIX_GPLUS_ROVER = "AGBGPR-BT-";
        private const string BT_DEVICE_PREFIX_G2 = "AGBG2-BT-";
        private const string BT_DEVICE_PREFIX_G2A = "AGBG2A-BT-";
        private const string BT_DEVICE_PREFIX_GMINI = "AGBGM-BT-";
        private const string BT_DEVICE_PREFIX_GMINIR = "AGBGMR-BT-";

        /// <summary>
        /// The v3 prefix does not extend the v1/v2 one: "AGBGMR3-BT-" and "AGBGMR-BT-" differ at
        /// the seventh character, so a name matches at most one of the two GMini-R checks.
        /// </summary>
        private const string BT_DEVICE_PREFIX_GMINIR_V3 = "AGBGMR3-BT-";

        public static bool IsGPlus(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            // A name with either the plain or the Rover prefix counts as GPlus.
            return deviceName.StartsWith(BT_DEVICE_PREFIX_GPLUS) || deviceName.StartsWith(BT_DEVICE_PREFIX_GPLUS_ROVER);
        }

        public static bool IsG2(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            return deviceName.StartsWith(BT_DEVICE_PREFIX_G2);
        }

        public static bool IsG2A(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            return deviceName.StartsWith(BT_DEVICE_PREFIX_G2A);
        }

        /// <summary>
        /// A G2A name does not start with the G2 prefix ("AGBG2A-" against "AGBG2-"), so both
        /// checks are needed to cover the series.
        /// </summary>
        public static bool IsG2Series(string deviceName)
        {
            return IsG2(deviceName) || IsG2A(deviceName);
        }

        public static bool IsGMini(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            return deviceName.StartsWith(BT_DEVICE_PREFIX_GMINI);
        }

        public static bool IsGMiniR_v1v2(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            return deviceName.StartsWith(BT_DEVICE_PREFIX_GMINIR);
        }

        public static bool IsGMiniR_v3(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            return deviceName.StartsWith(BT_DEVICE_PREFIX_GMINIR_V3);
        }

        public static bool IsGMiniRSeries(string deviceName)
        {
            return IsGMiniR_v1v2(deviceName) || IsGMiniR_v3(deviceName);
        }

        public static bool IsAgriBusDevice(string deviceName)
        {
            // GPlus names are not part of this set, so IsAgriBusDevice("AGBGP-BT-1") is false.
            return IsG2Series(deviceName) || IsGMiniRSeries(deviceName) || IsGMini(deviceName);
        }

        public static bool IsTelvoViaDevice(string deviceName) => IsAgriBusDevice(deviceName);
    }
}
