/*
 * Sends a one-byte on/off command of type ComSetting from App to the given address.
 */
namespace Aid.Messages.AgriBus;

public class OnOffCommandMessage : AgriBusMessage {
    public OnOffEnum OnOff { get; set; }

    public OnOffCommandMessage(AddressEnum destAddress, OnOffEnum onoff)
        : base(1, MessageTypeEnum.ComSetting, MessageFunctionEnum.Command,
          destAddress, AddressEnum.App) {
        OnOff = onoff;
        // The payload is built at construction, so the message is ready to send; after changing
        // OnOff, call UpdateBinaryData again.
        this.UpdateBinaryData();

    }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        this.Payload[0] = (byte)OnOff;

        this.UpdateCrc24();
    }
}
