namespace Aid.AgriBusNavi
{
    /// <summary>
    /// GNSS受信機を指している
    /// </summary>
    public enum GnssSourceEnum : int
    {
        /// <summary>
        /// Values are explicit and 7 is not assigned; keep each number fixed, since the value is
        /// what is stored.
        /// </summary>
        Internal = 0,
        Usb = 1,
        Bluetooth = 2,
        Port = 3,
        DemoReplay = 4,
        DemoVirtual = 5,

        /// <summary>
        /// GPlusデバイス
        /// </summary>
        GPlus = 6,
        /// <summary>
        /// Value 7 is skipped, so no member maps to it and a stored 7 has no name.
        /// </summary>
        AutoSteerGnssTest = 8,
        /// <summary>
        /// 天宏 DPC-G3-AB-RH　テセオンGmini
        /// </summary>
        GMini = 9,
        /// <summary>
        /// 天宏 DPC-G3-AL テセオンGmini-R
        /// </summary>
        GMiniR = 10,
        /// <summary>
        /// 天弘DPC-G3-D3 テセオン G2
        /// </summary>
        G2 = 11,
        /// <summary>
        /// Ntrip v1/v2 対応GNSS受信機
        /// </summary>
        NtripClient = 12,
    }
}
