/*
 * Drives AgriBusCore the way the app feeds it: bytes pass through a MessageDecoder, each decoded
 * message goes to HandleMessage, and Update advances the calculated state by the given
 * milliseconds. FeedFix builds a GGA from GnssProperties plus a checksummed VTG, and DeviceInfo
 * builds a device info value frame. xUnit makes a new class instance per test, so core and decoder
 * start fresh each time. The collection name matches MessageDecoderTests, which keeps the two
 * classes from decoding side by side.
 */
using System.Globalization;
using System.Text;
using Aid.AgriBusCore;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Navigation;
using Aid.Utility;
using Core = Aid.AgriBusCore.AgriBusCore;

namespace Aid.Tests.AgriBusCore;

[Collection("MessageDecoder")]
public class AgriBusCoreTests
{
    private readonly Core core = new();
    private readonly MessageDecoder decoder = new();
    private static readonly LatLonPoint Tokyo = new(35.681236, 139.767125, 3.5);

    /// <summary>
    /// The loop ends on NoMessage, and also on any status that hands back no message, so only whole
    /// decoded messages reach the core.
    /// </summary>
    private void Feed(byte[] bytes)
    {
        decoder.AppendByteArray(bytes.AsSpan());
        IBinaryMessage? message = null;
        while (decoder.GetNextMessage(ref message) != MessageDecoder.ResultStatusEnum.NoMessage && message != null) core.HandleMessage(message);
    }

    private void FeedFix(LatLonPoint position, double course = 0, double speedMs = 0)
    {
        var fix = new GnssProperties { LatLonPoint = position, GnssStatus = GnssProperties.GnssStatusEnum.RtkFixed, NumOfSats = 12 };
        // The VTG speed field is in km/h, so 2 m/s is written as 7.200. The invariant culture
        // keeps '.' as the decimal mark on any machine.
        var vtg = NmeaChecksum.AddChecksum(string.Format(CultureInfo.InvariantCulture, "$GPVTG,{0:0.00},T,,M,,N,{1:0.000},K,R", course, speedMs * 3.6));
        Feed(Encoding.ASCII.GetBytes(Nmea0183Decoder.ToNmeaString(fix) + "\r\n" + vtg + "\r\n"));
    }

    private static byte[] DeviceInfo(string firmware)
    {
        // Payload layout as used here: serial at offset 0 (its 17 characters end exactly at 17),
        // bootloader version at 17, firmware at 29.
        var info = new GPlusDeviceInfoValueMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device);
        Encoding.ASCII.GetBytes("AGBGP-SN-00001234", info.Payload);
        Encoding.ASCII.GetBytes("1.0.2", info.Payload[17..]);
        Encoding.ASCII.GetBytes(firmware, info.Payload[29..]);
        info.UpdateBinaryData();
        return info.BinaryData;
    }

    [Fact]
    public void GgaBecomesTheCalculatedPosition()
    {
        // Tokyo at 139.77°E falls in UTM zone 54 north, because floor((139.77 + 180) / 6) + 1 =
        // 54.
        FeedFix(Tokyo);
        core.Update(100);

        var calc = core.CalculatedGnssProperties;
        Assert.True((calc.UtmPoint - Tokyo.ToUtmPoint()).L < 0.01);
        Assert.Equal(new UtmZone(54, true), calc.UtmPoint.Zone);
        Assert.Equal(GnssProperties.GnssStatusEnum.RtkFixed, calc.GnssStatus);
        Assert.Equal(12, calc.NumOfSats);
        Assert.True(calc.PositionStatus.IsActive);
    }

    [Fact]
    public void DeviceInfoReplyGivesFirmwareVersionAndBootloaderMode()
    {
        Assert.Null(core.FirmwareVersion);
        Feed(DeviceInfo("2.4.1"));
        Assert.Equal((2, 4, 1), (core.FirmwareVersion.Major, core.FirmwareVersion.Minor, core.FirmwareVersion.Build));
        Assert.Equal(0, core.BootLoaderVersion.CompareTo(new Aid.Utility.Version("1.0.2")));
        Assert.Equal(Core.DeviceTypeEnum.GPlus, core.DeviceType);
        Assert.False(core.IsInBootloaderMode);

        // The firmware field carrying the BootloaderMode text is what switches the core into
        // bootloader mode, and it also leaves no valid firmware version.
        Feed(DeviceInfo(GPlusDeviceInfoValueMessage.BootloaderMode));
        Assert.True(core.IsInBootloaderMode);
        Assert.False(core.FirmwareVersion.IsValid);
    }

    [Fact]
    public void FrameOfTheWrongLengthIsRefused()
    {
        // A 40-byte IMU payload is the wrong length. The throw happens before any state changes,
        // as the raw acceleration staying zero shows.
        var shortImu = new Frame(MessageTypeEnum.ImuData, AddressEnum.Imu, new byte[40]);
        Assert.Throws<ArgumentException>(() => core.HandleMessage(shortImu));
        Assert.Equal(Vector3.Zero, core.ImuAccelRaw);
    }

    [Fact]
    public void UpdateAndEstimateMovePositionAlongTheHeadingAtTheGivenSpeed()
    {
        // Driving east (compass 90, heading -90 counter-clockwise) at 2 m/s; the heading filter is off.
        core.SingleAntennaHeadingLowPassFilterRatio = 0;
        // The later fixes are built as metre offsets from this UTM point, so the expected
        // positions are plain sums.
        var start = Tokyo.ToUtmPoint();
        FeedFix(start.ToLatLonPoint(), 90, 2);
        core.Update(100);
        // Under 0.1 m per cycle the heading is carried on from the first fix's course, not from 0.
        FeedFix((start + new Vector3(0.05, 0, 0)).ToLatLonPoint(), 90, 2);
        core.Update(100);
        core.EstimatePositionAndAttitude(0, out float crawlHeading, out _, out _, out _, out _);
        Assert.Equal(-90, crawlHeading, 1);
        FeedFix((start + new Vector3(2, 0, 0)).ToLatLonPoint(), 90, 2);
        // The 2 m move over the 1000 ms cycle gives 2 m/s.
        core.Update(1000);

        // Predicting 1.5 s ahead at 2 m/s eastward gives an offset of 2 × 1.5 = 3.0 m in X and
        // none in Y.
        core.EstimatePositionAndAttitude(1.5, out float heading, out _, out _, out _, out Vector3 offset);
        Assert.Equal(-90, heading, 1);
        Assert.Equal(3.0, offset.X, 2);
        Assert.Equal(0.0, offset.Y, 2);

        var status = new MobileStatus();
        // The antenna is at start + 2 m east, and heading east puts a point 1 m behind it at start
        // + 1 m.
        core.UpdateMobileStatus(status, new Vector3(0, -1, 0));   // 1 m behind the antenna
        Assert.True((status.Position - (start + new Vector3(1, 0, 0))).L < 0.01);
        Assert.Equal(2.0, status.Velocity.X, 2);
    }
}
