/*
 * Encodes a GNSS mode command in a 12-byte payload, with the mode in byte 1. UpdateBinaryData
 * writes no other payload byte itself before running UpdateCrc24. UpdateFromBinaryData only runs
 * the base step, so GnssMode is never read back. OverWriteWith therefore checks the type and
 * length but leaves GnssMode as it was.
 */
namespace Aid.Messages.AgriBus
{
    public class GPlusGnssModeCommandMessage : AgriBusMessage
    {
        public enum GnssModeEnum
        {
            SingleGnss = 0x00,
            GPlusDual = 0x01,
            GPlusMBL = 0x02
        }

        public const int GPlusModeCommandMessagePayloadLength = 12;

        #region Variables

        // Public properties
        public GnssModeEnum GnssMode { get; set; }

        #endregion

        #region Constructors

        public GPlusGnssModeCommandMessage()
            : this(MessageFunctionEnum.Command, AddressEnum.Device, AddressEnum.App)
        {

        }

        public GPlusGnssModeCommandMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(GPlusModeCommandMessagePayloadLength, MessageTypeEnum.GPlusMode, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion


        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            // Byte 0 and bytes 2..11 are not set here; they keep whatever the base step or earlier
            // use left in them.
            Payload[1] = (byte)GnssMode;

            UpdateCrc24();
        }

        /// <summary>
        /// Method to read the data from the byte array to the local variables
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();
        }

        /// <summary>
        /// Overwrites all data fields with the given GenericMessage object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.GPlusMode)
            {
                throw new ArgumentException();
            }

            // The length check is exact: any payload size other than 12 throws.
            if (msg.PayloadLength != GPlusModeCommandMessagePayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion

    }
}
