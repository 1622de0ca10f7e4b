namespace Aid.Messages.AgriBus;

/// <summary>
/// Sets the positioning mode of the device: byte 0 of the 8-byte payload, as RtkModeMessage reports it.
/// </summary>
public class DeviceRtkModeCommandMessage : AgriBusMessage {
    public DeviceModeEnum Mode { get; set; }

    public DeviceRtkModeCommandMessage(DeviceModeEnum mode)
        : base(RtkModeMessage.RtkModeMessagePayloadLength, MessageTypeEnum.DeviceRtkMode, MessageFunctionEnum.Command, AddressEnum.Device, AddressEnum.App) {
        Mode = mode;
        UpdateBinaryData();
    }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        Payload.Clear();
        Payload[0] = (byte)Mode;
        UpdateCrc24();
    }
}
