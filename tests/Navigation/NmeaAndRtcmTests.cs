/*
 * Feeds NMEA sentences to Nmea0183Decoder and checks what lands in GnssProperties, including the
 * derived UTM point, heading and speed. It also encodes a GGA back to text and decodes it again.
 * The RTCM test cuts one byte stream into small chunks for RtcmDecoder and reads out whole frames
 * between appends.
 */
using Aid.GeoInfo;
using Aid.Messages.Rtcm;
using Aid.Navigation;
using Aid.Tests.Support;
using Aid.Utility;

namespace Aid.Tests.Navigation;

public class NmeaAndRtcmTests
{
    [Fact]
    public void GgaVtgAndRmcFillGnssPropertiesWithUtmPosition()
    {
        var prop = new GnssProperties();
        // AddChecksum appends a valid checksum, so the decode below reaches the fields; fix
        // quality 4 maps to RtkFixed.
        string gga = NmeaChecksum.AddChecksum("$GPGGA,092741.00,3552.49502,N,13945.30800,E,4,10,0.89,35.1,M,0.0,M,5.0,5555");
        Assert.True(Nmea0183Decoder.DecodeMessage(prop, gga, true));
        Assert.Equal(GnssProperties.GnssStatusEnum.RtkFixed, prop.GnssStatus);
        Assert.Equal(10, prop.NumOfSats);
        // Latitude comes as degrees and minutes, ddmm.mmmmm: 35 + 52.49502 / 60 ≈ 35.874917
        // degrees.
        Assert.Equal(35 + 52.49502 / 60, prop.LatLonPoint.Lat, 9);
        Assert.Equal(139 + 45.30800 / 60, prop.LatLonPoint.Lon, 9);
        // Longitude 139.755 gives zone floor((139.755 + 180) / 6) + 1 = 54.
        Assert.Equal(new UtmZone(54, true), prop.UtmPoint.Zone);
        // The stored UTM point is exactly the conversion of the stored latitude and longitude.
        Assert.Equal(prop.LatLonPoint.ToUtmPoint(), prop.UtmPoint);
        Assert.True(prop.GxggaMessageRxStatus.IsActive && prop.PositionStatus.IsActive);
        Assert.Equal(gga, prop.LastGxggaMessage);

        // VTG: true course 90 deg (east) is -90 deg counter-clockwise, kept in 0..360; 36 km/h is 10 m/s.
        Assert.True(Nmea0183Decoder.DecodeMessage(prop, NmeaChecksum.AddChecksum("$GPVTG,90.0,T,,M,19.4,N,36.0,K,A"), true));
        Assert.Equal(270f, prop.SingleAntennaHeading);
        // 36 km/h divided by 3.6 is 10 m/s; the knots field is not used for this value.
        Assert.Equal(10f, prop.SingleAntennaVelocity, 4);

        // RMC gives course and knots only while no VTG is being received.
        var rmcOnly = new GnssProperties();
        // A fresh properties object has never received a VTG, so RMC supplies the course and
        // speed.
        Assert.True(Nmea0183Decoder.DecodeMessage(rmcOnly, NmeaChecksum.AddChecksum("$GNRMC,092741.00,A,3552.49502,N,13945.30800,E,10.0,180.0,141226,,,D"), true));
        Assert.Equal(180f, rmcOnly.SingleAntennaHeading);
        // 10 knots times 1852 / 3600 is about 5.1444 m/s.
        Assert.Equal(5.1444, rmcOnly.SingleAntennaVelocity, 3);
        // The RMC carries the same coordinates as the GGA, so both give the same UTM easting.
        Assert.Equal(prop.UtmPoint.X, rmcOnly.UtmPoint.X, 6);

        // Replacing the two checksum hex digits with "00" makes the sentence fail its checksum,
        // and DecodeMessage returns false.
        Assert.False(Nmea0183Decoder.DecodeMessage(new GnssProperties(), gga[..^2] + "00", true));
    }

    [Fact]
    public void ToNmeaStringWritesA24HourTimeAndTheFixDigit()
    {
        var prop = new GnssProperties();
        Nmea0183Decoder.DecodeMessage(prop, NmeaChecksum.AddChecksum("$GPGGA,152741.00,3552.49502,N,13945.30800,E,4,10,0.89,35.1,M,0.0,M,5.0,5555"), true);
        string gga = Nmea0183Decoder.ToNmeaString(prop);
        string[] fields = gga.Split(',');
        // The time field holds the current UTC hour, not the 15 that was decoded from the input
        // sentence.
        Assert.Equal(DateTime.UtcNow.ToString("HH"), fields[1][..2]);
        // Field 6 carries the fix digit, so RtkFixed is written back as 4.
        Assert.Equal("4", fields[6]);
        var back = new GnssProperties();
        // The encoded sentence decodes again, so its checksum and field layout are accepted by the
        // decoder itself.
        Assert.True(Nmea0183Decoder.DecodeMessage(back, gga, true));
        Assert.Equal(GnssProperties.GnssStatusEnum.RtkFixed, back.GnssStatus);
        Assert.Equal(prop.LatLonPoint.Lat, back.LatLonPoint.Lat, 6);
    }

    [Fact]
    public void RtcmStreamIsSplitIntoMessagesSkippingGarbageAndBadCrc()
    {
        var corrupted = Rtcm3.Frame(1077, 40);
        // Flipping byte 20 damages the body but leaves the length header intact, so only the CRC
        // can reveal the fault.
        corrupted[20] ^= 0xFF;
        // Two leading junk bytes and a stray 0xFF between frames test resynchronisation on the
        // preamble.
        byte[] stream = [0x00, 0x12, .. Rtcm3.Frame(1005, 19), 0xFF, .. corrupted, .. Rtcm3.Frame(1077, 120), .. Rtcm3.Frame(1230, 8)];

        var decoder = new RtcmDecoder();
        var types = new List<int>();
        // Seven-byte chunks split frames across appends; Math.Min trims the last chunk to the
        // bytes that remain.
        for (int i = 0; i < stream.Length; i += 7)
        {
            decoder.AppendBinaryData(stream.AsSpan(i, Math.Min(7, stream.Length - i)));
            while (decoder.GetNextMessage() is { } msg) types.Add(msg.MessageType);
        }
        // The junk bytes and the corrupted frame are dropped; the three valid frames come out in
        // stream order.
        Assert.Equal(new[] { 1005, 1077, 1230 }, types);

        // Two frames of one type queued before they are read each keep their own bytes.
        byte[] twoOfAType = [.. Rtcm3.Frame(1077, 40), .. Rtcm3.Frame(1077, 120)];
        decoder.AppendBinaryData(twoOfAType);
        // Frames are returned in arrival order with their own lengths, 40 and then 120.
        Assert.Equal(40, decoder.GetNextMessage().MessageLength);
        Assert.Equal(120, decoder.GetNextMessage().MessageLength);
    }
}
