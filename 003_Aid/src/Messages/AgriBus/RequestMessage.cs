/*
 * Builds a request with an empty payload for any message type. The destination defaults to Device
 * and the source to App, and the frame and CRC are built in the constructor.
 */
namespace Aid.Messages.AgriBus;

public class RequestMessage : AgriBusMessage {
    public const int ConnectionRequestMessagePayloadLength = 0;

    public RequestMessage(MessageTypeEnum messageType) : this(messageType, AddressEnum.Device, AddressEnum.App) { }
    public RequestMessage(MessageTypeEnum messageType, AddressEnum dstAddress) : this(messageType, dstAddress, AddressEnum.App) { }
    public RequestMessage(MessageTypeEnum messageType, AddressEnum dstAddress, AddressEnum srcAddress) : base(ConnectionRequestMessagePayloadLength, messageType, MessageFunctionEnum.Request, dstAddress, srcAddress) {
        UpdateBinaryData();
    }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();

        UpdateCrc24();
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();


    }

    public override void OverWriteWith(AgriBusMessage msg) {
        // Only the payload length is checked, so a message of any type with an empty payload is
        // accepted.
        if (msg.PayloadLength != ConnectionRequestMessagePayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}
