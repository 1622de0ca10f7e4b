/*
 * Carries one firmware data packet in a 259-byte payload made of a 3-byte header and 256 data
 * bytes. The header holds the sequence number, then the valid-data size little-endian. Data bytes
 * are written and read through the indexer, which XORs each byte with a table entry chosen by its
 * index. UpdateBinaryData then fills the header and runs UpdateCrc24.
 */
namespace Aid.Messages.AgriBus
{
    public class FWUpdateDataMessage : AgriBusMessage
    {
        #region Variables

        // Public properties
        public const int FWDataPacketSize = 256;

        public static readonly byte[] JammingTable = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public const int FWDataHeaderSize = 3;

        public const int FWDataPayloadLength = 259;

        public byte SequenceNumber { get; set; }

        public ushort ValidDataSize { get; set; }

        public byte this[int i]
        {
            // Valid indexes are 0..255. Index i maps to payload byte 3 + i and is XORed with entry
            // i % 7, so getting an index returns exactly the value that was set there.
            get => (byte)(Payload[FWDataHeaderSize + i] ^ JammingTable[i % JammingTable.Length]);

            set
            {
                Payload[FWDataHeaderSize + i] = (byte)(value ^ JammingTable[i % JammingTable.Length]);
            }
        }
        #endregion

        #region Constructors

        public FWUpdateDataMessage()
            : this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
        {

        }

        public FWUpdateDataMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(FWDataPayloadLength, MessageTypeEnum.FWUpdateData, messageFunction, dstAddress, srcAddress)
        {

        }
        #endregion



        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Payload[0] = SequenceNumber;
            Payload[1] = (byte)((ValidDataSize >> 0) & 0xff);
            Payload[2] = (byte)((ValidDataSize >> 8) & 0xff);

            UpdateCrc24();
        }

        public void ResetData()
        {
            // Clears the 256 raw payload bytes directly, without going through the indexer's XOR.
            Payload.Slice(FWDataHeaderSize, FWDataPacketSize).Fill(0x00);
        }
        #endregion
    }
}
