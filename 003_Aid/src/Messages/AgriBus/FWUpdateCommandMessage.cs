/*
 * Encodes a 10-byte firmware-update command: byte 0 is the command type, byte 1 the update type,
 * bytes 2..5 the file size and bytes 6..9 the start address, both sizes little-endian. The payload
 * is filled only when UpdateBinaryData runs, so callers set the properties first and then call it.
 * The CRC step comes last, after every byte is written.
 */
namespace Aid.Messages.AgriBus
{
    public class FWUpdateCommandMessage : AgriBusMessage
    {
        public enum CommandTypeEnum
        {
            Request = 0x00,
            Abort = 0x01,
            Completed = 0x02
        }


        public enum UpdateTypeEnum
        {
            Application = 0x00,
            BootLoader = 0x01
        }

        #region Variables
        /// <summary>
        /// One more than 9, the highest payload index UpdateBinaryData writes.
        /// </summary>
        public const int FWUpdateMessagePayloadLength = 10;

        // Public properties
        public CommandTypeEnum ComandType { get; set; }

        public UpdateTypeEnum UpdateType { get; set; }

        public uint FileSize { get; set; }

        public uint StartAddress { get; set; }
        #endregion

        #region Constructors

        public FWUpdateCommandMessage()
            : this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
        {

        }


        public FWUpdateCommandMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(FWUpdateMessagePayloadLength, MessageTypeEnum.FWUpdate, messageFunction, dstAddress, srcAddress)
        {
        }

        #endregion



        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Payload[0] = (byte)ComandType;
            Payload[1] = (byte)UpdateType;
            // Least significant byte first: a FileSize of 0x00012345 gives the bytes 45 23 01 00.
            Payload[2] = (byte)((FileSize >> 0) & 0xff);
            Payload[3] = (byte)((FileSize >> 8) & 0xff);
            Payload[4] = (byte)((FileSize >> 16) & 0xff);
            Payload[5] = (byte)((FileSize >> 24) & 0xff);

            Payload[6] = (byte)((StartAddress >> 0) & 0xff);
            Payload[7] = (byte)((StartAddress >> 8) & 0xff);
            Payload[8] = (byte)((StartAddress >> 16) & 0xff);
            Payload[9] = (byte)((StartAddress >> 24) & 0xff);

            UpdateCrc24();
        }
        #endregion
    }
}
