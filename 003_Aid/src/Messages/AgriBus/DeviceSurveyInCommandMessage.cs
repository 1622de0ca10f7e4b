namespace Aid.Messages.AgriBus;

/// <summary>
/// Starts a base station's survey-in, or fixes it at a given position. 32-byte payload, little-endian:
/// [0] mode, [1-4] minimum duration (s), [5-8] accuracy limit, [9] 0x01, [10-13] latitude and [14-17] longitude
/// (1e-7 deg), [18-21] height (m), [22] latitude and [23] longitude below 1e-7 deg (1e-9 deg), [24] height below 1 m
/// (0.1 m), [25-28] accuracy (0.1), [29-31] zero. Values are truncated, not rounded; the sign rides on the main fields.
/// </summary>
public class DeviceSurveyInCommandMessage : AgriBusMessage {
    public const int DeviceSurveyInCommandPayloadLength = 32;

    public DeviceSurveyInModeEnum Mode { get; set; }
    public uint SvinMinDur { get; set; }
    public uint SvinAccLimit { get; set; }
    public double Lat { get; set; }
    public double Lon { get; set; }
    public double Height { get; set; }
    public double Acc { get; set; }

    public DeviceSurveyInCommandMessage(DeviceSurveyInModeEnum mode, uint svinMinDur, uint svinAccLimit, double lat, double lon, double height, double acc)
        : base(DeviceSurveyInCommandPayloadLength, MessageTypeEnum.DeviceSurveyIn, MessageFunctionEnum.Command, AddressEnum.Device, AddressEnum.App) {
        Mode = mode;
        SvinMinDur = svinMinDur;
        SvinAccLimit = svinAccLimit;
        Lat = lat;
        Lon = lon;
        Height = height;
        Acc = acc;
        UpdateBinaryData();
    }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        Payload.Clear();
        Payload[0] = (byte)Mode;
        BitConverter.TryWriteBytes(Payload[1..], SvinMinDur);
        BitConverter.TryWriteBytes(Payload[5..], SvinAccLimit);
        Payload[9] = 0x01;
        BitConverter.TryWriteBytes(Payload[10..], (int)Scaled(Lat, 7));
        BitConverter.TryWriteBytes(Payload[14..], (int)Scaled(Lon, 7));
        BitConverter.TryWriteBytes(Payload[18..], (int)Scaled(Height, 0));
        Payload[22] = (byte)Math.Abs(Scaled(Lat, 9) % 100);
        Payload[23] = (byte)Math.Abs(Scaled(Lon, 9) % 100);
        Payload[24] = (byte)Math.Abs(Scaled(Height, 1) % 10);
        BitConverter.TryWriteBytes(Payload[25..], (int)Scaled(Acc, 1));
        UpdateCrc24();
    }

    /// <summary>The value times 10^digits, cut towards zero (decimal, so 35.1234567 gives exactly 351234567).</summary>
    private static long Scaled(double value, int digits) {
        decimal scale = 1;
        for (int i = 0; i < digits; i++) scale *= 10;
        return (long)decimal.Truncate((decimal)value * scale);
    }
}
