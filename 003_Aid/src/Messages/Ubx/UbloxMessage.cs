/*
 * Holds one u-blox UBX frame in a fixed buffer sized for the largest payload, and checks it. A
 * frame is two preamble bytes, class, ID, little-endian payload length, payload and two checksum
 * bytes. CreateFrom optionally calls Validate, then copies into the shared Singleton, so each
 * successful call overwrites the previous frame. The nested enums give class and message ID values
 * for building or matching frames.
 */
using System;
using System.Collections.Generic;

namespace Aid.Messages.Ubx
{
	/// <summary>
	/// NEO-M8P-2のユーザガイドのプロトコルを想定しているが、他でも適切に動作する可能性がある。
	/// </summary>
	public class UbloxMessage : IBinaryMessage
	{
		public enum UbxClass : byte
		{
			MON = 0x0A,
			NAV = 0x01,
			NAV2 = 0x29,
			RXM = 0x02,
			SEC = 0x27,
			TIM = 0x0D,
			ACK = 0x05,
			CFG = 0x06,
			INF = 0x04,
			LOG = 0x21,
			MGA = 0x13,
			UPD = 0x09,
		}

		public enum UbxNAV : byte
		{
			CLOCK = 0x22,
			COV = 0x36,
			DOP = 0x04,
			EOE = 0x61,
			GEOFENCE = 0x39,
			HPPOSECEF = 0x13,
			HPPOSLLH = 0x14,
			ODO = 0x09,
			ORB = 0x34,
			PL = 0x62,
			POSECEF = 0x01,
			POSLLH = 0x02,
			PVT = 0x07,
			RELPOSNED = 0x3C,
			RESETODO = 0x10,
			SAT = 0x35,
			SBAS = 0x32,
			SIG = 0x43,
			SLAS = 0x42,
			STATUS = 0x03,
			SVIN = 0x3B,
			TIMEBDS = 0x24,
			TIMEGAL = 0x25,
			TIMEGLO = 0x23,
			TIMEGPS = 0x20,
			TIMELS = 0x26,
			TIMEQZSS = 0x27,
			TIMEUTC = 0x21,
			VELECEF = 0x11,
			VELNED = 0x12,
		};

		public enum CFG : byte
		{
			PRT = 0x00,
			MSG = 0x01,
			INF = 0x02,
			RST = 0x04,
			DAT = 0x06,
			RATE = 0x08,
			CFG = 0x09,
			ODO = 0x1E,
			NAV5 = 0x24,
			ANT = 0x13,
			USB = 0x1B,
			SBAS = 0x16,
			NMEA = 0x17,
			TP5 = 0x31, // TIMEPULSE
			VALSET = 0x8A,
			VALGET = 0x8B,
			VALDEL = 0x8C,
			GNSS = 0x3E,
			ITFM = 0x39,
			PWR = 0x57,
			RINV = 0x34,
			NAV5X = 0x23,
			DGNSS = 0x70,
			LOGFILTER = 0x47,
			TMODE3 = 0x71,
			GEOFENCE = 0x69,
		};

		public static UbloxMessage Singleton { get; } = new UbloxMessage();
		public const byte Preamble1 = 0xB5;
		public const byte Preamble2 = 0x62;
		public const int MessageHeaderSize = 6;
		public const int ChecksumSize = 2;
		public const int MaxPayloadSize = 65535;
		public const int MinRawDataLength = 8;
		/// <summary>
		/// 6-byte header + 65535-byte maximum payload + 2 checksum bytes.
		/// </summary>
		public const int RawDataSize = 65543;
		public int RawDataLength { get; private set; } = 0;

		/// <summary>
		/// Class values accepted by Validate; the byte at offset 2 is compared against this list.
		/// </summary>
		private static List<ushort> MessageClassList = new List<ushort>() { 0x0001, 0x0002, 0x0004, 0x0005, 0x0006, 0x0009, 0x000A, 0x000B, 0x000D, 0x0010, 0x0013, 0x0021, 0x0027, 0x0028, 0x0029, 0x00F0, 0x00F5 };

		public byte[] BinaryData { get; } = new byte[RawDataSize];

		protected UbloxMessage()
		{
		}

		protected UbloxMessage(byte[] rawData, int startIndex, int rawDataLength)
		{
			OverwriteWith(rawData, startIndex, rawDataLength);
		}

		public void OverwriteWith(byte[] rawData, int startIndex, int rawDataLength)
		{
			if (RawDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			for (int i = 0; i < rawDataLength; ++i)
			{
				BinaryData[i] = rawData[startIndex + i];
			}

			RawDataLength = (ushort)rawDataLength;
		}

		public static bool IsValidClass(ushort classId)
		{
			return MessageClassList.Contains(classId);
		}


		public static UbloxMessage CreateFrom(byte[] rawData, int startIndex, int rawDataLength, bool validate)
		{
			if (RawDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (validate && (false == Validate(rawData, startIndex, rawDataLength)))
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

			// message class check
			if (false == IsValidClass(rawData[startIndex + 2]))
			{
				return false;
			}

			// checksum check
			int payloadLength = rawData[startIndex + 4] | (rawData[startIndex + 5] << 8);
			if (MessageHeaderSize + payloadLength + ChecksumSize != rawDataLength)
			{
				return false;
			}

			byte checksum_A = 0;
			byte checksum_B = 0;
			// Two running 8-bit sums over class, ID, length and payload, wrapping at 256. For B5
			// 62 06 01 00 00 the steps give A = 06, 07, 07, 07 and B = 06, 0D, 14, 1B, so the
			// frame must end 07 1B.
			for (int i = 2; i < rawDataLength - ChecksumSize; ++i)
			{
				byte c = rawData[startIndex + i];
				checksum_A += c;
				checksum_B += checksum_A;
			}

			// Both checksum bytes must match.
			if ((checksum_A == rawData[startIndex + rawDataLength - 2]) && (checksum_B == rawData[startIndex + rawDataLength - 1]))
			{
				return true;
			}
			return false;
		}
	}
}
