/*
 * Tests the decoder on its own. One test feeds a stream that mixes AgriBus, NMEA and UBX messages
 * with junk, in two pieces, and records what each decoded message turns into. The other checks the
 * CRC-24Q routine, round-trips a correction settings command through encoding and decoding, and
 * then confirms that a copy with one bit flipped is refused. Frame builds an AgriBus frame of any
 * type and payload, which AgriBusCoreTests uses to send an IMU frame of the wrong length.
 */
using System.Text;
using Aid.AgriBusCore;
using Aid.AgriBusNavi;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Messages.Nmea;
using Aid.Messages.Ubx;
using Aid.Utility;

namespace Aid.Tests.AgriBusCore;

/// <summary>Decoded messages are process-wide singletons (AgriBusMessage, Nmea0183Message, UbloxMessage), so tests
/// that decode do not run side by side.</summary>
[Collection("MessageDecoder")]
public class MessageDecoderTests
{
    [Fact]
    public void StreamIsSplitIntoAgriBusNmeaAndUbxMessagesSkippingGarbage()
    {
        var ack = new AckMessage(MessageFunctionEnum.Ack, AddressEnum.App, AddressEnum.Device) { Result = AckMessage.ResultEnum.DataError };
        ack.UpdateBinaryData();
        var gga = NmeaChecksum.AddChecksum("$GPGGA,092741.00,3552.49502,N,13945.30800,E,4,10,0.89,35.1,M,0.0,M,5.0,5555");
        // The poll's bytes are used as a whole UBX frame. Bytes 2 and 3 hold class 0x01 and id
        // 0x07, the pair UBX gives to NAV-PVT.
        var ubxPoll = new UbxPollingMessage(UbloxMessage.UbxNAV.PVT, AddressEnum.Gnss1).Payload.ToArray();
        byte[] garbage = [0x00, 0x7E, 0x11];
        // The junk bytes sit before, between and after the messages, and none of them may appear
        // in what is seen.
        var stream = garbage.Concat(ack.BinaryData).Concat(garbage).Concat(Encoding.ASCII.GetBytes(gga + "\r\n")).Concat(ubxPoll).Concat(garbage).ToArray();

        var decoder = new MessageDecoder();
        var seen = new List<string>();
        // Bytes arrive in two pieces cut inside the ACK frame.
        foreach (var piece in new[] { stream[..9], stream[9..] })
        {
            decoder.AppendByteArray(piece.AsSpan());
            IBinaryMessage? m = null;
            while (decoder.GetNextMessage(ref m) != MessageDecoder.ResultStatusEnum.NoMessage && m != null)
            {
                // For an AgriBus message, payload byte 0 is read as the ACK result, which is how
                // DataError appears in the expected text.
                seen.Add(m switch
                {
                    AgriBusMessage a => $"AgriBus {a.MessageFunction} {a.SourceAddress} {(AckMessage.ResultEnum)a.Payload[0]}",
                    Nmea0183Message n => n.Message,
                    UbloxMessage u => $"UBX {u.BinaryData[2]:X2} {u.BinaryData[3]:X2} {u.RawDataLength}",
                    _ => m.GetType().Name,
                });
            }
        }

        Assert.Equal(["AgriBus Ack Device DataError", gga, "UBX 01 07 8"], seen);
    }

    [Fact]
    public void AgriBusFrameRoundTripsWithItsCrc24QAndACorruptedOneIsRefused()
    {
        Assert.Equal(0xCDE703u, Crc24.CalcFrom(Encoding.ASCII.GetBytes("123456789")));   // CRC-24Q check value
        var sent = new GnssCorrectionSettingsMessage(MessageFunctionEnum.Command)
        {
            DataSource = GnssCorrectionDataSourceEnum.NtripV1OnDevice, Host = "caster.example", Port = 2101, Path = "MOUNT", UserName = "user", Password = "pass",
        };
        sent.UpdateBinaryData();
        var frame = sent.BinaryData;
        // The CRC covers every byte except the last three, and it is stored there most significant
        // byte first.
        var crc = Crc24.CalcFrom(frame.AsSpan(0, frame.Length - 3));
        Assert.Equal(new[] { (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, frame[^3..]);

        var decoder = new MessageDecoder();
        decoder.AppendByteArray(frame.AsSpan());
        IBinaryMessage? message = null;
        Assert.Equal(MessageDecoder.ResultStatusEnum.GPlusMessageReceived, decoder.GetNextMessage(ref message));
        var received = new GnssCorrectionSettingsMessage();
        // OverWriteWith fills the typed message from the decoded frame. The destination
        // NtripSettings is checked even though only the function was passed when the sent message
        // was built.
        received.OverWriteWith((AgriBusMessage)message!);
        Assert.Equal((MessageTypeEnum.GnssCorrectionServiceSettings, MessageFunctionEnum.Command, AddressEnum.NtripSettings, AddressEnum.App),
            (received.MessageType, received.MessageFunction, received.DestinationAddress, received.SourceAddress));
        Assert.Equal((sent.DataSource, sent.Host, sent.Port, sent.Path, sent.UserName, sent.Password),
            (received.DataSource, received.Host, received.Port, received.Path, received.UserName, received.Password));

        // A single flipped bit no longer matches the CRC, so the decoder reports a validation
        // error and hands back no message.
        frame[20] ^= 0x01;
        decoder.AppendByteArray(frame.AsSpan());
        Assert.Equal(MessageDecoder.ResultStatusEnum.GPlusMessageValidationError, decoder.GetNextMessage(ref message));
        Assert.Null(message);
    }
}

/// <summary>An AgriBus frame of any type and payload, encoded by AgriBusMessage itself (header, then CRC-24Q).</summary>
internal class Frame : AgriBusMessage
{
    /// <summary>
    /// The destination is always App and the function always Value. The payload length passed to
    /// the base sets the frame size, so any length can be built.
    /// </summary>
    public Frame(MessageTypeEnum type, AddressEnum source, byte[] payload) : base(payload.Length, type, MessageFunctionEnum.Value, AddressEnum.App, source)
    {
        payload.CopyTo(Payload);
        UpdateBinaryData();
        // UpdateCrc24 runs after UpdateBinaryData, so it works on the encoded frame.
        UpdateCrc24();
    }
}
