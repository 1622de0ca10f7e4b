/*
 * Holds serial NMEA output settings (baud rate, output interval and a bit set of sentence types)
 * and maps them to and from a 16-byte payload. UpdateBinaryData targets offsets 0, 4 and 6 and
 * then updates the CRC. UpdateFromBinaryData reads the same offsets, and OverWriteWith validates a
 * received message before copying it in and re-parsing. The six Output properties are views onto
 * NmeaOutputType, so setting them and setting the flag set directly change the same state.
 */
using System.Data;

namespace Aid.Messages.AgriBus;

/// <summary>
/// ドライバからアプリにNMEAメッセージの設定を送信するときに使用する
/// </summary>
public class NmeaOutputSettingsMessage : AgriBusMessage
{
    /// <summary>
    /// One bit per sentence type, so any combination of types fits in the 16-bit value sent in the
    /// payload.
    /// </summary>
    [Flags]
    public enum NmeaOutputTypeEnum : ushort
    {
        None = 0,
        GGA = 0b1 << 0,
        VTG = 0b1 << 1,
        GSA = 0b1 << 2,
        GST = 0b1 << 3,
        RMC = 0b1 << 4,
        ZDA = 0b1 << 5,
    }

    private const int NmeaOutputSettingsMessagePayloadLength = 16;

    public const ushort OutputRate_1Hz = 1000;
    public const ushort OutputRate_5Hz = 0200;
    public const ushort OutputRate_10Hz = 0100;

    /// <summary>
    /// These defaults apply until a payload is parsed or the caller sets other values.
    /// </summary>
    public uint Baudrate { get; set; } = 115200;
    /// <summary>
    /// 出力間隔[msec]。　有効な値は、1000(1Hz)、200(5Hz)、100(10Hz)。
    /// </summary>
    public ushort MessageRate { get; set; } = OutputRate_1Hz;


    public NmeaOutputTypeEnum NmeaOutputType { get; set; }

    /// <summary>
    /// Each Output setter sets or clears only its own bit. For example, with GGA|RMC (0x11),
    /// OutputVTG = true gives 0x13, then OutputGGA = false gives 0x12.
    /// </summary>
    public bool OutputGGA
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.GGA); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.GGA;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.GGA;
        }
    }
    public bool OutputVTG
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.VTG); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.VTG;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.VTG;
        }
    }
    public bool OutputGSA
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.GSA); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.GSA;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.GSA;
        }
    }
    public bool OutputGST
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.GST); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.GST;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.GST;
        }
    }
    public bool OutputRMC
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.RMC); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.RMC;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.RMC;
        }
    }
    public bool OutputZDA
    {
        get { return this.NmeaOutputType.HasFlag(NmeaOutputTypeEnum.ZDA); }
        set
        {
            if (value == true)
                this.NmeaOutputType |= NmeaOutputTypeEnum.ZDA;
            else
                this.NmeaOutputType &= ~NmeaOutputTypeEnum.ZDA;
        }
    }

    /// <summary>
    /// Shortcut constructor addressed from App to Device.
    /// </summary>
    public NmeaOutputSettingsMessage(MessageFunctionEnum function) : this(function, AddressEnum.Device, AddressEnum.App) { }
    public NmeaOutputSettingsMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(NmeaOutputSettingsMessagePayloadLength, MessageTypeEnum.DeviceNmeaOutputSettings, messageFunction, dstAddress, srcAddress)
    { }

    public override void UpdateBinaryData()
    {
        base.UpdateBinaryData();

        // Baudrate (4 bytes), MessageRate (2 bytes) and the flag set (2 bytes) are converted with
        // BitConverter in host byte order and targeted at offsets 0, 4 and 6.
        var data32 = BitConverter.GetBytes(Baudrate);
        data32.CopyTo(Payload[..(Payload.Length-0)]);

        var data16 = BitConverter.GetBytes(MessageRate);
        data16.CopyTo(Payload[(4)..]);

        var data16n = BitConverter.GetBytes((ushort)NmeaOutputType);
        data16n.CopyTo(Payload[(6)..]);

        // Runs last, so the CRC is taken after the fields are placed.
        UpdateCrc24();
    }
    public override void UpdateFromBinaryData()
    {
        base.UpdateFromBinaryData();

        // Uses the same offsets and byte order as UpdateBinaryData. An unlisted bit in bytes 6–7
        // is kept in NmeaOutputType as it is.
        Baudrate       = BitConverter.ToUInt32(Payload[..(Payload.Length-0)]);
        MessageRate    = BitConverter.ToUInt16(Payload[(4)..]);
        NmeaOutputType = (NmeaOutputTypeEnum)BitConverter.ToUInt16(Payload[(6)..]);
    }
    /// <summary>
    /// Throws ArgumentException on a different type or payload length before copying; otherwise
    /// copies via base and re-parses.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.DeviceNmeaOutputSettings) throw new ArgumentException();
        if (msg.PayloadLength != NmeaOutputSettingsMessagePayloadLength) throw new ArgumentException();
        base.OverWriteWith(msg);
        UpdateFromBinaryData();
    }
}
