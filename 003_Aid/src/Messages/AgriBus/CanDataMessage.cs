namespace Aid.Messages.AgriBus;

/// <summary>
/// A CAN frame carried in an AgriBus message. Payload: CAN id (4 bytes, little-endian), extended-id flag (1 byte),
/// data length (1 byte), data (8 bytes).
/// </summary>
public class CanDataMessage : AgriBusMessage {
    public const int CanDataPayloadLength = 14;
    public const int MaxCanDataLength = 8;

    public int CanId { get; set; }
    public bool IsExtended { get; set; }
    public int DataLength { get; set; }
    public Span<byte> Data => Payload.Slice(6, MaxCanDataLength);

    public CanDataMessage() : this(0, false, MaxCanDataLength, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Can1) { }

    public CanDataMessage(int canId, bool isExtended, int dataLength, MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(CanDataPayloadLength, MessageTypeEnum.CanData, messageFunction, dstAddress, srcAddress) {
        CanId = canId;
        IsExtended = isExtended;
        DataLength = dataLength;
    }

    /// <summary>Writes the header and the CAN id, flag and length; subclasses then fill Data and call UpdateCrc24.</summary>
    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        BitConverter.TryWriteBytes(Payload[0..4], CanId);
        Payload[4] = (byte)(IsExtended ? 1 : 0);
        Payload[5] = (byte)DataLength;
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        CanId = BitConverter.ToInt32(Payload[0..4]);
        IsExtended = Payload[4] != 0;
        DataLength = Payload[5];
    }

    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.CanData || msg.PayloadLength != CanDataPayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}
