// Feeds AgriBusCore what a G+ unit sends over its serial link, built with the project's message classes: a device
// info reply, an ACK, IMU frames (100 Hz) and NMEA GGA/VTG sentences (10 Hz) of a vehicle driving straight at
// 2 m/s on compass course 30 degrees. The bytes go through MessageDecoder and HandleMessage; Update runs every 100 ms.
using System.Globalization;
using System.Text;
using Aid.AgriBusCore;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Navigation;
using Aid.Utility;

var core = new AgriBusCore();
var decoder = new MessageDecoder();

void Feed(byte[] bytes)
{
    decoder.AppendByteArray(bytes.AsSpan());
    while (true)
    {
        IBinaryMessage? message = null;
        decoder.GetNextMessage(ref message);
        if (message == null) break;
        core.HandleMessage(message);
    }
}

var info = new GPlusDeviceInfoValueMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device);
Encoding.ASCII.GetBytes("AGBGP-SN-00001234", info.Payload);
Encoding.ASCII.GetBytes("1.0.2", info.Payload[17..]);
Encoding.ASCII.GetBytes("2.4.1", info.Payload[29..]);
info.UpdateBinaryData();
Feed(info.BinaryData);

var ack = new AckMessage(MessageFunctionEnum.Ack, AddressEnum.App, AddressEnum.Device) { Result = AckMessage.ResultEnum.NoError };
ack.UpdateBinaryData();
Feed(ack.BinaryData);

const double Speed = 2.0, Course = 30.0;   // m/s; compass degrees, so the heading is -30 (counter-clockwise)
var start = new LatLonPoint(35.681236, 139.767125, 3.5).ToUtmPoint();
var track = Matrix3.RotateAroundAxisZ(-Course * Math.PI / 180) * new Vector3(0, Speed * 0.1, 0);
var fix = new GnssProperties { GnssStatus = GnssProperties.GnssStatusEnum.RtkFixed, NumOfSats = 14 };
var vtg = NmeaChecksum.AddChecksum(string.Format(CultureInfo.InvariantCulture, "$GPVTG,{0:0.0},T,,M,{1:0.00},N,{2:0.00},K,R", Course, Speed * 1.943844, Speed * 3.6));

Console.WriteLine("cycle  position (UTM E,N,h,zone)                 heading   pitch    roll   speed");
for (int cycle = 1; cycle <= 30; cycle++)
{
    for (int i = 0; i < 10; i++)
    {
        // Nose up by 1 degree, no rotation. The sensor's own Y axis points backward (ImuDataMessage flips it), so the
        // gravity reaction it reports is (0, -g sin 1, g cos 1).
        Feed(new Frame(MessageTypeEnum.ImuData, AddressEnum.Imu, Floats(0, 0, 0, 0, -9.8f * MathF.Sin(MathF.PI / 180), 9.8f * MathF.Cos(MathF.PI / 180), 30, 0, -40, 25, 0, 0, 0)).BinaryData);
    }
    fix.LatLonPoint = (start + track * cycle).ToLatLonPoint();
    Feed(Encoding.ASCII.GetBytes(Nmea0183Decoder.ToNmeaString(fix) + "\r\n" + vtg + "\r\n"));
    core.Update(100);

    if (cycle % 5 == 0)
    {
        var calc = core.CalculatedGnssProperties;
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,5}  {1,-40} {2,8:0.00} {3,7:0.00} {4,7:0.00} {5,7:0.00}",
            cycle, calc.UtmPoint, core.GyroIntegratedAttitude.Z, core.GyroIntegratedAttitude.X, core.GyroIntegratedAttitude.Y, calc.SingleAntennaVelocity));
    }
}

var status = new MobileStatus();
core.UpdateMobileStatus(status, new Vector3(0, -1.5, 0));
core.EstimatePositionAndAttitude(1.0, out float heading, out float roll, out float pitch, out _, out Vector3 ahead);
Console.WriteLine($"GNSS status {core.CalculatedGnssProperties.GnssStatus}, {core.CalculatedGnssProperties.NumOfSats} satellites, direction {core.Direction}");
Console.WriteLine($"Point 1.5 m behind the antenna: {status.Position}, heading {status.Heading:0.00}, speed {status.Velocity.L:0.00} m/s");
Console.WriteLine($"In 1 s: {core.CalculatedGnssProperties.UtmPoint + ahead} (offset {ahead.X:0.000},{ahead.Y:0.000},{ahead.Z:0.000}), heading {heading:0.00}, pitch {pitch:0.00}, roll {roll:0.00}");
Console.WriteLine($"Device: {core.DeviceType}, firmware {core.FirmwareVersion}, bootloader {core.BootLoaderVersion}, in bootloader mode {core.IsInBootloaderMode}");

static byte[] Floats(params float[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

/// <summary>An AgriBus frame of any type, encoded by AgriBusMessage itself (header, then CRC-24Q).</summary>
class Frame : AgriBusMessage
{
    public Frame(MessageTypeEnum type, AddressEnum source, byte[] payload) : base(payload.Length, type, MessageFunctionEnum.Value, AddressEnum.App, source)
    {
        payload.CopyTo(Payload);
        UpdateBinaryData();
        UpdateCrc24();
    }
}
