/*
 * Decodes a one-byte firmware-update status reply into Status. OverWriteWith accepts only an
 * FWUpdateStatus message with a 1-byte payload, passes it to base.OverWriteWith and then
 * re-parses. UpdateBinaryData writes nothing, so this type is only parsed, never encoded.
 */
namespace Aid.Messages.AgriBus
{
    public class FWUpdateStatusMessage : AgriBusMessage
    {
        public enum StatusEnum
        {
            WaitReady = 0x00,
            WaitRequest = 0x01,
            DataTransfer = 0x02,
            DataTransferFinished = 0x03,
            Abort = 0x04,
            BootloaderDeploy = 0x05,
            Complete = 0x06,
            WaitReboot = 0x07,
            ModeError = 0x08
        }

        #region Variables

        // Public properties
        public const int FWUpdateStatusPayloadLength = 1;

        public StatusEnum Status { get; set; }

        #endregion

        #region Constructors
        public FWUpdateStatusMessage()
            : this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
        {

        }

        public FWUpdateStatusMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(FWUpdateStatusPayloadLength, MessageTypeEnum.FWUpdateStatus, messageFunction, dstAddress, srcAddress)
        {

        }
        #endregion

        #region Public methods
        public override void UpdateBinaryData()
        {

        }

        /// <summary>
        /// Method to read the data from the byte array to the local variables
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {


                // Reads byte 12 of the whole BinaryData frame, not Payload. The enum cast never
                // throws, so a value with no name passes through as it is. The catch covers only
                // an out-of-range index, which leaves Status unchanged.
                Status = (StatusEnum)BinaryData[12];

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
            if (msg.MessageType != MessageTypeEnum.FWUpdateStatus)
            {
                throw new ArgumentException();
            }

            // Both checks run before base.OverWriteWith, so a rejected message throws before any
            // of its data is taken over.
            if (msg.PayloadLength != FWUpdateStatusPayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion

    }

}
