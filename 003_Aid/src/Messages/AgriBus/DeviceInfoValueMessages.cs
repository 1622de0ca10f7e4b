using System.Text;

namespace Aid.Messages.AgriBus;

/// <summary>
/// A device's reply holding one ASCII text of fixed width, padded with NUL bytes.
/// </summary>
public abstract class DeviceTextValueMessage : AgriBusMessage {
    protected string Text { get; private set; } = string.Empty;

    protected DeviceTextValueMessage(int payloadLength, MessageTypeEnum messageType)
        : base(payloadLength, messageType, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        Payload.Clear();
        byte[] text = Encoding.ASCII.GetBytes(Text);
        text.AsSpan(0, Math.Min(text.Length, PayloadLength)).CopyTo(Payload);
        UpdateCrc24();
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        Text = Encoding.ASCII.GetString(Payload).TrimEnd('\0');
    }

    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageType || msg.PayloadLength != PayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}

/// <summary>Serial number of the device: 32 ASCII characters.</summary>
public class DeviceSerialNumberMessage : DeviceTextValueMessage {
    public const int SerialNumberLength = 32;
    public string SerialNumber => Text;

    public DeviceSerialNumberMessage() : base(SerialNumberLength, MessageTypeEnum.DeviceSerialNumber) { }
}

/// <summary>IMEI of the device's cellular modem: 15 digits.</summary>
public class DeviceImeiMessage : DeviceTextValueMessage {
    public const int ImeiLength = 15;
    public string Imei => Text;

    public DeviceImeiMessage() : base(ImeiLength, MessageTypeEnum.DeviceImei) { }
}

/// <summary>IMSI of the SIM in the device's cellular modem: 15 digits.</summary>
public class DeviceImsiMessage : DeviceTextValueMessage {
    public const int ImsiLength = 15;
    public string Imsi => Text;

    public DeviceImsiMessage() : base(ImsiLength, MessageTypeEnum.DeviceImsi) { }
}
