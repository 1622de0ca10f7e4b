/*
 * Decodes a 48-byte status payload from a Keya steering unit into encoder counts, a fault bit set,
 * two settings flags and a steering angle. Callers either invoke UpdateFromBinaryData after the
 * payload is filled, or pass a received message to OverWriteWith. OverWriteWith checks the type
 * and length, copies the message in through the base class and then re-parses it. All parsed
 * properties have private setters, and in this class only UpdateFromBinaryData assigns them.
 */
using Aid.Utility;

namespace Aid.Messages.AgriBus;

public class KeyaSteerStatusMessage : AgriBusMessage {
    public const byte KeyaSteerStatusMessagePayloadLength = 48;
    /// <summary>
    /// Multiplier from encoder counts (offset from center) to CurrentSteeringAndle. For example,
    /// 1000 counts above center gives 1000 × 0.0024 ≈ 2.4.
    /// </summary>
    public const double EncoderToSteeringAngleRatio = 0.002400000000000384;
    public byte EncoderCountResponseEnabled { get; private set; }
    public bool ControlStatus { get; private set; }
    public int EncoderRawCountCurrent { get; private set; }
    public int EncoderRawCountCenter { get; private set; }
    public int EncoderRawCountLimit { get; private set; }
    public int EncoderRawCountMin { get; private set; }
    public int EncoderRawCountMax { get; private set; }
    public int EncoderRawCountTarget { get; private set; }
    public FaultCodeEnum FaultCode { get; private set; }
    public bool EncoderSettingsAcceptable { get; private set; }
    public bool EncoderSettingsEnabled { get; private set; }
    public double CurrentSteeringAndle { get; private set; }

    public KeyaSteerStatusMessage() : this(AddressEnum.AutoDrive, AddressEnum.App) { }
    public KeyaSteerStatusMessage(AddressEnum dstAddress, AddressEnum srcAddress) : base(KeyaSteerStatusMessagePayloadLength, MessageTypeEnum.KeyaSteerStatus, MessageFunctionEnum.Value, dstAddress, srcAddress) {
        TimeoutTimeMs = 2000;
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        
        EncoderCountResponseEnabled = Payload[0];
        ControlStatus               = Payload[1]             != 0;
        // Each count is a 4-byte little-endian value. Byte promotion to int and the shift by 24
        // make it signed, so a top byte of 0x80 or more yields a negative count.
        EncoderRawCountCurrent      = Payload[2] | Payload[3] << 8 | Payload[ 4] << 16 | Payload[5] << 24;
        EncoderRawCountCenter       = Payload[6] | Payload[7] << 8 | Payload[ 8] << 16 | Payload[9] << 24;
        EncoderRawCountLimit        = Payload[10]| Payload[11] << 8 | Payload[12] << 16 | Payload[13] << 24;
        EncoderRawCountMin          = Payload[14]| Payload[15] << 8 | Payload[16] << 16 | Payload[17] << 24;
        EncoderRawCountMax          = Payload[18]| Payload[19] << 8 | Payload[20] << 16 | Payload[21] << 24;
        EncoderRawCountTarget       = Payload[22]| Payload[23] << 8 | Payload[24] << 16 | Payload[25] << 24;
        // Two little-endian bytes form a flag set, and several faults can be set at once. For
        // example, 0x0012 is OverVoltage together with LessVoltage.
        FaultCode                   = (FaultCodeEnum)(ushort)(Payload[26]  | Payload[27] << 8);
        var tmp                     = Payload[28];
        // Byte 28 packs two 2-bit fields, bits 0–1 and bits 2–3. Each flag is true only when its
        // field equals exactly 1, so field values 0, 2 and 3 all read as false.
        EncoderSettingsAcceptable   = (tmp    & 0b11) == 1;
        EncoderSettingsEnabled      = ((tmp >> 2) & 0b11) == 1;
        
        // The angle is relative to the center count. Current 1500 and center 500 give 1000 × ratio
        // ≈ 2.4; a count below center gives a negative angle.
        var @set = EncoderRawCountCurrent - EncoderRawCountCenter;
        CurrentSteeringAndle = @set * EncoderToSteeringAngleRatio;
    }
    /// <summary>
    /// Throws ArgumentException before touching this instance when the type or payload length
    /// differ. Otherwise it copies via base and re-parses, so the properties match the new payload.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.KeyaSteerStatus) throw new ArgumentException();
        if (msg.PayloadLength != KeyaSteerStatusMessagePayloadLength) throw new ArgumentException();
        base.OverWriteWith(msg);
        UpdateFromBinaryData();
    }

    [Flags]
    public enum FaultCodeEnum : ushort {
        ControlDisabled           = 0b0000_0000_0000_0001,
        OverVoltage               = 0b0000_0000_0000_0010,
        HwOverCurrentProtection   = 0b0000_0000_0000_0100,
        EepromError               = 0b0000_0000_0000_1000,
        LessVoltage               = 0b0000_0000_0001_0000,
        Brake                     = 0b0000_0000_0010_0000,
        SwOverCurrentProtection   = 0b0000_0000_0100_0000,
        ControlModeFailure        = 0b0000_0000_1000_0000,
        WorkingModeFailure        = 0b0000_0001_0000_0000,
        SpeedLossProtection       = 0b0000_0010_0000_0000,
        TemperatureAlarm          = 0b0000_0100_0000_0000,
        HallError                 = 0b0000_1000_0000_0000,
        Reserved                  = 0b0001_0000_0000_0000,
        Rs232cBreak               = 0b0010_0000_0000_0000,
        CanBreak                  = 0b0100_0000_0000_0000,
        BlockingFor2seconds       = 0b1000_0000_0000_0000,
    }

    
}
