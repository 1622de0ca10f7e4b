/*
 * Carries a device mode in byte 0 of an 8-byte payload, in both directions. UpdateBinaryData
 * writes the mode and then the CRC, and UpdateFromBinaryData reads it back.
 */
namespace Aid.Messages.AgriBus;

public class RtkModeMessage : AgriBusMessage {
    public const int RtkModeMessagePayloadLength = 8;
    public DeviceModeEnum Mode { get; set; }

    /// <summary>
    /// Leaves the type, function and addresses to the single-argument base constructor.
    /// </summary>
    public RtkModeMessage() : base(RtkModeMessagePayloadLength) {
        TimeoutTimeMs = 5000;
    }

    public RtkModeMessage(AddressEnum dstAddress, AddressEnum srcAddress)
        : base(RtkModeMessagePayloadLength, MessageTypeEnum.DeviceRtkMode,
               MessageFunctionEnum.Value, dstAddress, srcAddress) {
        TimeoutTimeMs = 5000;
    }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        Payload[0] = (byte)Mode;

        UpdateCrc24();
    }
    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        try {

            // A byte outside the listed values becomes an unnamed DeviceModeEnum value.
            Mode = (DeviceModeEnum)(Payload[0x00]);
        } catch {
            
        }
    }

    public override void OverWriteWith(AgriBusMessage msg) {
        // Checks only the payload length, not the message type, before copying and re-parsing.
        if (msg.PayloadLength != RtkModeMessagePayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }

}
