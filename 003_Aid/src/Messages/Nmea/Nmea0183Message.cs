/*
 * Holds one NMEA 0183 sentence in a fixed 1032-byte buffer and checks its XOR checksum. CreateFrom
 * optionally runs Validate, then copies the bytes into the shared Singleton and decodes them as
 * ASCII into Message. Each successful call overwrites that one instance, so callers must read it
 * before the next call.
 */
using System;
using System.Text;

namespace Aid.Messages.Nmea
{
	public class Nmea0183Message : IBinaryMessage
	{
		public static Nmea0183Message Singleton { get; } = new Nmea0183Message();
		public const byte Preamble = 0x24;
		public const byte ChecksumDivider = 0x2A;
		public const int MessageHeaderSize = 6;
		public const int ChecksumSize = 2;
		public const int MaxMessageSize = 1024;
		public const int MinRawDataLength = 8;
		public const int RawDataSize = 1032;
		public int RawDataLength { get; private set; } = 0;
		/// <summary>
		/// Indexed by character code minus 0x30; a negative entry marks a character not accepted as
		/// a hex digit.
		/// </summary>
		private static sbyte[] AsciiHex2DecTable = { 0x0, 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8, 0x9, -1, -1, -1, -1, -1, -1, -1, 0xA, 0xB, 0xC, 0xD, 0xE, 0xF, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 0xA, 0xB, 0xC, 0xD, 0xE, 0xF, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

		public byte[] BinaryData { get; } = new byte[RawDataSize];
		public string Message { get; set; } = null;

		protected Nmea0183Message()
		{
		}

		protected Nmea0183Message(byte[] rawData, int startIndex, int rawDataLength)
		{
			OverwriteWith(rawData, startIndex, rawDataLength);
		}

		public void OverwriteWith(byte[] rawData, int startIndex, int rawDataLength)
		{
			// Lengths over the buffer size throw before anything is copied.
			if (RawDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			for (int i = 0; i < rawDataLength; ++i)
			{
				BinaryData[i] = rawData[startIndex + i];
			}

			RawDataLength = (ushort)rawDataLength;
			Message = Encoding.ASCII.GetString(BinaryData, 0, RawDataLength);
		}

		public static sbyte GetAsciiHex2Dec(byte c)
		{
			// Codes outside 0x30–0x66 return -1 without using the table.
			if ((0x30 <= c) && (c <= 0x66))
			{
				return AsciiHex2DecTable[c - 0x30];
			}
			return -1;
		}

		public static Nmea0183Message CreateFrom(byte[] rawData, int startIndex, int rawDataLength, bool validate)
		{
			if (RawDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (validate && (false == Nmea0183Message.Validate(rawData, startIndex, rawDataLength)))
			{
				return null;
			}

			Singleton.OverwriteWith(rawData, startIndex, rawDataLength);

			return Singleton;
		}

		public static bool Validate(byte[] rawData, int startIndex, int rawDataLength)
		{
			// rawDataLength check
			if (rawDataLength < MinRawDataLength)
			{
				return false;
			}

			byte checksum = 0;
			// XORs every byte after the first, stopping before the last three, i.e. between a
			// leading '$' and the '*' before the two checksum digits. For "$ABCD*04" the XOR is
			// 0x41^0x42^0x43^0x44 = 0x04.
			for (int i = 1; i < (rawDataLength - ChecksumSize - 1); ++i)
			{
				byte c = rawData[startIndex + i];
				checksum = (byte)(checksum ^ c);
			}

			// The last two bytes are read as the high and low hex digits; '0' and '4' give 0x04,
			// matching the example.
			sbyte hexH = GetAsciiHex2Dec(rawData[startIndex + rawDataLength - ChecksumSize]);
			sbyte hexL = GetAsciiHex2Dec(rawData[startIndex + rawDataLength - ChecksumSize + 1]);
			if ((0 <= hexH) && (0 <= hexL))
			{
				byte convertedChecksum = (byte)(((byte)hexH << 4) | (byte)hexL);
				if (checksum != convertedChecksum)
				{
					return false;
				}
			}

			// Reaching here with both digits valid means the checksum matched; a non-hex digit
			// fails validation.
			if ((0 <= hexH) && (0 <= hexL))
			{
				return true;
			}
			return false;
		}
	}
}
