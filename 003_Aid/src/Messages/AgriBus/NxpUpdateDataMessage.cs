/*
 * Carries one 512-byte block of an update image after a 3-byte header holding a sequence number
 * and a valid-data size. Callers write data bytes through the indexer, set the header properties,
 * then call UpdateBinaryData so the CRC covers both the header and the data.
 */
namespace Aid.Messages.AgriBus;

public class NxpUpdateDataMessage : AgriBusMessage {
    public const int NXP_DATA_PACKET_SIZE = 0x200;
    public const int NXP_DATA_HEADER_SIZE = 0b0_0000_0011;

    /// <summary>
    /// 515 bytes in total: a 3-byte header plus 512 data bytes.
    /// </summary>
    public const ushort NXP_UPDATE_DATA_MESSAGE_PAYLOAD_LENGTH = NXP_DATA_PACKET_SIZE + NXP_DATA_HEADER_SIZE;

    public static readonly byte[] JammingTable = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];

    public byte SequenceNumber { get; set; }
    public ushort ValidDataSize { get; set; }
    /// <summary>
    /// Index i is a data position from 0 to 511, mapped to Payload[3 + i]. Both set and get XOR the
    /// byte with JammingTable[i % 7], so a get returns the value that was set.
    /// </summary>
    public byte this[int i] {
        get {
            var src = Payload[NXP_DATA_HEADER_SIZE + i];
            var key = JammingTable[i % JammingTable.Length];
            return (byte)(src ^ key);
        }
        set {
            var key = JammingTable[i % JammingTable.Length];
            Payload[NXP_DATA_HEADER_SIZE + i] = (byte)(value ^ key);
        }
    }

    public NxpUpdateDataMessage()
        : base(NXP_UPDATE_DATA_MESSAGE_PAYLOAD_LENGTH, MessageTypeEnum.FWUpdateData,
               MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();

        this.Payload[0x00] = SequenceNumber;
        this.Payload[0x01] = (byte)(ValidDataSize & 0xFF);
        // ValidDataSize is stored little-endian in bytes 1–2.
        this.Payload[0x02] = (byte)((ValidDataSize >> 8) & 0xFF);

        this.UpdateCrc24();
    }

    /// <summary>
    /// Zeros the 512 data bytes directly in Payload, without the indexer's XOR; the header bytes
    /// are left as they are.
    /// </summary>
    public void ResetData() {
        for (var i = 0; i < NXP_DATA_PACKET_SIZE; i++) {
            this.Payload[NXP_DATA_HEADER_SIZE + i] = 0x00;
        }
    }
}
