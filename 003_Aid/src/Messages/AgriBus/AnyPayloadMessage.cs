namespace Aid.Messages.AgriBus;

/// <summary>
/// A message whose payload layout is not known here: a received frame of any length is kept whole and its payload
/// is read through Payload.
/// </summary>
public abstract class AnyPayloadMessage : AgriBusMessage
{
    protected AnyPayloadMessage(MessageTypeEnum messageType, MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(0, messageType, messageFunction, dstAddress, srcAddress) { }

    public override void OverWriteWith(AgriBusMessage msg)
    {
        if (BinaryData.Length != msg.RawDataLength) BinaryData = new byte[msg.RawDataLength];
        RawDataLength = msg.RawDataLength;
        base.OverWriteWith(msg);
        UpdateFromBinaryData();
    }
}
