/*
 * Says which program a unit runs, as one mode byte in an 8-byte payload. UpdateBinaryData writes
 * the header, zeroes the payload, sets byte 0 and refreshes the CRC. OverWriteWith checks only the
 * payload length, not the message type, before taking the frame and reading Mode back.
 */
namespace Aid.Messages.AgriBus;

/// <summary>
/// Which program a unit runs: byte 0 of the 8-byte payload is 0 for the firmware, 1 for the bootloader.
/// </summary>
public class DeviceAppModeMessage : AgriBusMessage {
    public const int DeviceAppModeMessagePayloadLength = 8;
    public enum AppModeEnum : byte { Firmware = 0, Bootloader = 1 }

    public AppModeEnum Mode { get; set; }

    public DeviceAppModeMessage()
        : base(DeviceAppModeMessagePayloadLength, MessageTypeEnum.DeviceAppMode, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.MCU2) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        // Zeroing first keeps bytes 1 to 7 at zero whatever the buffer held.
        Payload.Clear();
        Payload[0] = (byte)Mode;
        UpdateCrc24();
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        Mode = (AppModeEnum)Payload[0];
    }

    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.PayloadLength != DeviceAppModeMessagePayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }

    /// <summary>
    /// Any byte other than 1 gives false, including values with no enum name.
    /// </summary>
    public bool IsInBootloaderMode() => Mode == AppModeEnum.Bootloader;
}
