/*
 * Builds test frames whose body is one repeated fill byte, with the message type written over its
 * first 12 bits and a CRC over header and body. For example, 1077 is written as 0x43, then 0x5 in
 * the top nibble of the next byte.
 */
using Aid.Messages;

namespace Aid.Tests.Support;

/// <summary>Builds RTCM3 frames (preamble, 10-bit length, 12-bit type, filler, CRC-24Q) for tests.</summary>
public static class Rtcm3
{
    public static byte[] Frame(int messageType, int bodyLength, byte fill = 0x5A)
    {
        var frame = new byte[3 + bodyLength + 3];
        frame[0] = 0xD3;
        frame[1] = (byte)(bodyLength >> 8 & 0x03);
        frame[2] = (byte)bodyLength;
        for (int i = 3; i < 3 + bodyLength; i++) frame[i] = fill;
        frame[3] = (byte)(messageType >> 4);
        frame[4] = (byte)((messageType & 0x0F) << 4 | fill & 0x0F);
        uint crc = Crc24.CalcFrom(frame.AsSpan(0, 3 + bodyLength));
        frame[^3] = (byte)(crc >> 16);
        frame[^2] = (byte)(crc >> 8);
        frame[^1] = (byte)crc;
        return frame;
    }
}
