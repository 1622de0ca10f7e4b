/*
 * Builds a 21-byte command for a firmware transfer: byte 0 is the command, bytes 1..4 hold the
 * binary size least significant byte first, and bytes 5..20 hold the MD5 digest. The full
 * constructor copies its arguments into the properties and calls UpdateBinaryData, which writes
 * the payload and then runs UpdateCrc24.
 */
namespace Aid.Messages.AgriBus
{
    public class EspUpdateStartFinishCommandMessage : AgriBusMessage
    {
        public enum EspUpdateCommandEnum
        {
            Start,
            Stop,
            Finish,
            StartUpdate = Start,
            FinishUpdate = Finish,
        }

        #region Variables

        // Public properties
        public EspUpdateCommandEnum Cmd { get; set; }

        public uint BinarySize { get; set; }

        public byte[] BinaryMD5 { get; set; } = new byte[16];
        #endregion

        #region Constructors
        public EspUpdateStartFinishCommandMessage()
            : base(21, MessageTypeEnum.EspUpdateStartFinish, MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
        {

        }

        public EspUpdateStartFinishCommandMessage(EspUpdateCommandEnum cmd, uint len, byte[] binMd5)
            : this()
        {
            Cmd = cmd;
            BinarySize = len;
            // A null digest leaves the 16 zero bytes in place. A shorter one fills only its
            // prefix, and one longer than 16 makes CopyTo throw.
            binMd5?.CopyTo(BinaryMD5, 0);

            UpdateBinaryData();
        }
        #endregion

        #region  Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Payload[0] = (byte)Cmd;

            Payload[1] = (byte)((BinarySize >> 0) & 0xff);
            Payload[2] = (byte)((BinarySize >> 8) & 0xff);
            Payload[3] = (byte)((BinarySize >> 16) & 0xff);
            Payload[4] = (byte)((BinarySize >> 24) & 0xff);

            for (int i = 0; i < BinaryMD5.Length; i++)
            {
                // BinaryMD5 must hold at most 16 bytes, because indexes 5..20 are the last ones
                // the 21-byte payload has.
                Payload[5 + i] = BinaryMD5[i];
            }

            UpdateCrc24();
        }
        #endregion
    }
}
