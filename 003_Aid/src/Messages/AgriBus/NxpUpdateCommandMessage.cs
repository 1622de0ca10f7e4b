/*
 * Builds the 10-byte command that starts, aborts or completes a firmware or bootloader update,
 * carrying the image size and start address. The caller sets the properties and calls
 * UpdateBinaryData, which fills the payload and then the CRC.
 */
using Aid.Messages;

namespace Aid.Messages.AgriBus;

public class NxpUpdateCommandMessage : AgriBusMessage {
    public const ushort NXP_UPDATE_COMMAND_MESSAGE_PAYLOAD_LENGTH = 0x0A;
    /// <summary>
    /// Some names share values: Start_Update equals Request (0), Canceled equals Abort (1), and in
    /// UpdateTypeEnum Firmware equals Application (0).
    /// </summary>
    public enum CommandTypeEnum {
        Request,
        Abort,
        Completed,
        Start_Update = Request,
        Canceled = Abort,
    }
    public enum UpdateTypeEnum {
        Application,
        BootLoader,
        Firmware = Application,
    }

    public CommandTypeEnum ComandType { get; set; }
    public UpdateTypeEnum UpdateType { get; set; }
    public uint FileSize { get; set; }
    public uint StartAddress { get; set; }

    public NxpUpdateCommandMessage()
        : base(NXP_UPDATE_COMMAND_MESSAGE_PAYLOAD_LENGTH, MessageTypeEnum.FWUpdate, 
               MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();

        this.Payload[0x00] = (byte)this.ComandType;
        this.Payload[0x01] = (byte)this.UpdateType;

        // FileSize goes in bytes 2–5 and StartAddress in bytes 6–9, low byte first. For example, a
        // FileSize of 0x00012345 becomes 45 23 01 00.
        this.Payload[0x02] = (byte)(this.FileSize & 0xFF);
        this.Payload[0x03] = (byte)((this.FileSize >> 8) & 0xFF);
        this.Payload[0x04] = (byte)((this.FileSize >> 16) & 0xFF);
        this.Payload[0x05] = (byte)((this.FileSize >> 24) & 0xFF);

        this.Payload[0x06] = (byte)(this.StartAddress & 0xFF);
        this.Payload[0x07] = (byte)((this.StartAddress >> 8) & 0xFF);
        this.Payload[0x08] = (byte)((this.StartAddress >> 16) & 0xFF);
        this.Payload[0x09] = (byte)((this.StartAddress >> 24) & 0xFF);

        this.UpdateCrc24();
    }
}
