/*
 * Endpoint addresses for AgriBus messages, covering the app, the device and its MCUs, then buses,
 * radios, IO, ISO functions, web, null and broadcast. Every value fits in one byte. Groups begin
 * at decimal multiples of ten; for example, Can1 is 0x0A (10) and Imu is 0x28 (40).
 */
namespace Aid.Messages.AgriBus
{
    public enum AddressEnum : int
    {
        App                 = 0x00,
        Device              = 0x01,
        MCU1                = 0x02,
        MCU2                = 0x03,

        Can1                = 0x0A,
        Can2                = 0x0B,

        Gnss1               = 0x14,
        Gnss2               = 0x15,
        Bluetooth           = 0x16,
        Lpwa                = 0x17,
        Uart                = 0x18,

        Cellular            = 0x1E,
        WiFi                = 0x1F,

        Imu                 = 0x28,

        DigitalIn           = 0x32,
        DigitalOut          = 0x33,

        AnalogIn            = 0x3C,
        AnalogOut           = 0x3D,

        Iso                 = 0x64,

        /// <summary>
        /// ISO IM
        /// </summary>
        IsoIM               = 0x65,

        /// <summary>
        /// ISO WS
        /// </summary>
        IsoWS               = 0x66,

        IsoVT               = 0x67,

        IsoTC               = 0x68,

        SpeedPulse          = 0x6E,

        FirmwareUpdate      = 0x78,

        NtripSettings       = 0x82,

        AutoDrive           = 0x8C,

        Sar                 = 0xC8,
        Mam                 = 0xC9,

        AgriBus_Web         = 0xFA,  // 250

        Null                = 0xFE,  // 254
        /// <summary>
        /// NoAddress shares 0xFE with Null, so a switch can list only one of the two names, and
        /// Enum.ToString may print either name.
        /// </summary>
        NoAddress           = Null,
        Broadcast           = 0xFF,  // 255

        // Names the settings app uses for the same units.
        MAIN                = Device,
        /// <summary>
        /// These aliases repeat existing values, so comparisons treat MAIN and Device, LTE and
        /// Cellular, and NTRIP and WiFi as equal.
        /// </summary>
        ESP                 = MCU1,
        NXP                 = MCU2,
        LTE                 = Cellular,
        NTRIP               = WiFi,
        NTRIP_CASTER        = NtripSettings,
        GNSS_1              = Gnss1,
        GNSS_2              = Gnss2,
    }
}
