/*
 * Receives the one-byte progress state of a firmware update. OverWriteWith checks the message type
 * and a payload length of 1, copies the message via base, and then sets Status from byte 0.
 */
namespace Aid.Messages.AgriBus;

public class NxpUpdateStatusMessage : AgriBusMessage {
    public const ushort NXP_UPDATE_STATUS_MESSAGE_PAYLOAD_LENGTH = 1;
    public enum StatusEnum {
        WaitReady = 0,
        WaitRequest,
        DataTransfer,
        DataTransferFinished,
        Abort,
        BootloaderDeploy,
        Complete,
        WaitReboot,
        ModeError,
        // Names the settings app uses: the bootloader waits for data, or the firmware reboots into it.
        UpdateReady = DataTransfer,
        Reboot = WaitRequest,
    }

    public StatusEnum Status { get; set; }

    public NxpUpdateStatusMessage()
        : base(NXP_UPDATE_STATUS_MESSAGE_PAYLOAD_LENGTH, MessageTypeEnum.FWUpdateStatus,
               MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App) { }

    public override void UpdateBinaryData() {
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        try {
            // A byte outside the listed values becomes an unnamed StatusEnum value rather than one
            // of the named states.
            Status = (StatusEnum)(Payload[0x00]);
        }
        catch { }
        
    }

    /// <summary>
    /// Throws ArgumentException before copying when the type or length differ.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.FWUpdateStatus) throw new ArgumentException();

        if (msg.PayloadLength != NXP_UPDATE_STATUS_MESSAGE_PAYLOAD_LENGTH) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}
