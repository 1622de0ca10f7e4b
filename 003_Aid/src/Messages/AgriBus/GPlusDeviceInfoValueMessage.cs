/*
 * Decodes a device-info reply of fixed-width ASCII fields into strings: serial number (17 bytes),
 * bootloader version (12), firmware version (12), IMSI (15) and IMEI (15), 71 bytes in all. A
 * 17-byte payload carrying only the serial number is also accepted, and then the other four
 * strings are set empty. OverWriteWith checks the type and one of the two lengths, passes the
 * message to base.OverWriteWith and then re-parses. UpdateBinaryData writes no fields; it only
 * runs the base step and UpdateCrc24.
 */
namespace Aid.Messages.AgriBus
{
    public class GPlusDeviceInfoValueMessage : AgriBusMessage
    {
        public const string BootloaderMode = "BBBBB";

        public const int SerialNumberLength = 17;

        public const int BootLoaderVersionLength = 12;

        public const int FirmwareVersionLength = 12;

        public const int ImsiLength = 15;

        public const int ImeiLength = 15;

        public const int ConnectionValueMessagePayloadLength = SerialNumberLength + BootLoaderVersionLength + FirmwareVersionLength + ImsiLength + ImeiLength;

        public const int PreviousVersionConnectionValueMessagePayloadLength = SerialNumberLength;

        private const int SerialNumberStartIndex = 0;

        /// <summary>
        /// The offsets follow from the lengths: bootloader at 17, firmware at 29, IMSI at 41 and
        /// IMEI at 56, ending at 71.
        /// </summary>
        private const int BootLoaderVersionStartIndex = SerialNumberStartIndex + SerialNumberLength;

        private const int FirmwareVersionStartIndex = BootLoaderVersionStartIndex + BootLoaderVersionLength;

        private const int ImsiStartIndex = FirmwareVersionStartIndex + FirmwareVersionLength;

        private const int ImeiStartIndex = ImsiStartIndex + ImsiLength;

        #region Variables

        // Private properties
        private Span<byte> SerialNumberBinary => Payload.Slice(SerialNumberStartIndex, SerialNumberLength);

        private Span<byte> BootLoaderVersionBinary => Payload.Slice(BootLoaderVersionStartIndex, BootLoaderVersionLength);

        private Span<byte> FirmwareVersionBinary => Payload.Slice(FirmwareVersionStartIndex, FirmwareVersionLength);

        private Span<byte> ImsiBinary => Payload.Slice(ImsiStartIndex, ImsiLength);

        private Span<byte> ImeiBinary => Payload.Slice(ImeiStartIndex, ImeiLength);

        // Public properties
        public string? SerialNumber { get; private set; }

        public string? BootLoaderVersion { get; private set; }

        public string? FirmwareVersion { get; private set; }

        public string? Imsi { get; private set; }

        public string? Imei { get; private set; }

        /// <summary>
        /// Compares the trimmed firmware string with five 'B' characters. A 17-byte reply leaves
        /// FirmwareVersion empty, so this is false then.
        /// </summary>
        public bool IsInBootloaderMode => FirmwareVersion == BootloaderMode;

        #endregion

        #region Constructors

        public GPlusDeviceInfoValueMessage()
            : this(MessageFunctionEnum.Value, AddressEnum.Device, AddressEnum.App)
        {

        }

        public GPlusDeviceInfoValueMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(ConnectionValueMessagePayloadLength, MessageTypeEnum.GPlusDeviceInfo, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion


        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            UpdateCrc24();
        }

        /// <summary>
        /// Method to read the data from the byte array to the local variables
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                // Decoded over all 17 bytes without trimming, so any NUL padding stays in the
                // string.
                SerialNumber = System.Text.Encoding.ASCII.GetString(SerialNumberBinary);

                // The four other slices lie past byte 17, so they are read only when the full
                // 71-byte payload is present.
                if (PayloadLength == ConnectionValueMessagePayloadLength)
                {
                    var endChars = new char[] { '\0' };
                    // TrimEnd drops only trailing NULs; NULs or spaces inside the text stay.
                    BootLoaderVersion = System.Text.Encoding.ASCII.GetString(BootLoaderVersionBinary).TrimEnd(endChars);
                    FirmwareVersion = System.Text.Encoding.ASCII.GetString(FirmwareVersionBinary).TrimEnd(endChars);
                    Imsi = System.Text.Encoding.ASCII.GetString(ImsiBinary).TrimEnd(endChars);
                    Imei = System.Text.Encoding.ASCII.GetString(ImeiBinary).TrimEnd(endChars);
                }
                else
                {
                    BootLoaderVersion = string.Empty;
                    FirmwareVersion = string.Empty;
                    Imsi = string.Empty;
                    Imei = string.Empty;
                }

            }
            catch { }
        }

        /// <summary>
        /// Overwrites all data fields with the given GenericMessage object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.GPlusDeviceInfo)
            {
                throw new ArgumentException();
            }

            // Both the current 71-byte layout and the older 17-byte layout pass; any other length
            // throws before the base is called.
            if (msg.PayloadLength != ConnectionValueMessagePayloadLength && msg.PayloadLength != PreviousVersionConnectionValueMessagePayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion

    }
}
