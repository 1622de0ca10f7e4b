/*
 * Represents one RTCM frame: a 3-byte header (0xD3, 6 bits of VersionInfo, a 10-bit length), the
 * payload, and a 3-byte CRC. CreateFrom parses and checks a complete frame, then fills an instance
 * taken from the caller's dictionary or a new one. Subclasses call ResetDecodeBitCursor to start
 * at the payload, then read fields in wire order through GetValue, which advances DecodeBitCursor.
 */
using System;
using System.Collections.Generic;

namespace Aid.Messages.Rtcm
{

	public class RtcmMessage : IBinaryMessage
	{
		/// <summary>
		/// Used by GetValue to mask the first and last bytes of a field, indexed by bit position
		/// counted from the most significant bit.
		/// </summary>
		private static byte[] DataBitMaskStart = { 0xFF, 0x7F, 0x3F, 0x1F, 0x0F, 0x07, 0x03, 0x01 };
		private static byte[] DataBitMaskEnd = { 0x80, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC, 0xFE, 0xFF };
		public const byte Preamble = 0xD3;
		public const int MessageHeaderSize = 3;
		public const int CrcSize = 3;
		public const int MaxMessageSize = 1024;
		public const int MinRawDataLength = 6;
		public const int MaxRawDataSize = MessageHeaderSize + MaxMessageSize + CrcSize;  // == 1030 

		public byte VersionInfo { get; private set; }
		public int MessageLength { get; private set; }
		public UInt16 MessageType { get; private set; }
		public byte[] BinaryData { get; private set; }
		public int RawDataLength { get; private set; }
		protected int DecodeBitCursor { get; private set; }

		protected RtcmMessage(int rawDataLength)
		{
			// Allocates only the buffer; no fields are set until OverwriteWith runs.
			BinaryData = new byte[rawDataLength];
		}

		protected RtcmMessage(int rawDataLength, byte[] originalData, int startIndex, int dataLength, int messageLength, byte versionInfo, ushort messageType)
		{
			BinaryData = new byte[rawDataLength];
			OverwriteWith(originalData, startIndex, dataLength, messageLength, versionInfo, messageType);
		}

		public virtual void OverwriteWith(byte[] rawData, int startIndex, int dataLength, int messageLength, byte versionInfo, ushort messageType)
		{
			// Throws when the frame is larger than the buffer; nothing is copied in that case.
			if (BinaryData.Length < dataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			for (int i = 0; i < dataLength; ++i)
			{
				BinaryData[i] = rawData[startIndex + i];
			}

			RawDataLength = (ushort)dataLength;
			MessageLength = messageLength;
			VersionInfo = versionInfo;
			MessageType = messageType;
		}

		protected void ResetDecodeBitCursor()
		{
			DecodeBitCursor = 0;
		}

		protected UInt64 GetValue(int numOfBits)
		{
			// Reads 1 to 64 bits, since the result is a 64-bit value.
			if ((numOfBits < 1) || (64 < numOfBits))
			{
				throw new ArgumentOutOfRangeException();
			}

			UInt64 res = GetValue(DecodeBitCursor, numOfBits);
			// The cursor advances only after a successful read, so fields must be read in wire
			// order.
			DecodeBitCursor += numOfBits;
			return res;
		}

		private UInt64 GetValue(int startBit, int numOfBits)
		{
			if ((numOfBits < 1) || (64 < numOfBits))
			{
				throw new ArgumentOutOfRangeException();
			}

			UInt64 newValue = 0;

			// Bit positions count from the most significant bit of the first payload byte, after
			// the 3-byte header. For startBit 12 and numOfBits 12, the start is byte 1 with mask
			// 0x0F and the end is byte 2 at bit 7 with mask 0xFF and no shift, giving (byte1 &
			// 0x0F) << 8 | byte2.
			int startByteIndex = startBit / 8;
			int startBitIndex = startBit % 8;
			byte startBitMask = DataBitMaskStart[startBitIndex];

			int endByteIndex = (startBit + numOfBits - 1) / 8;
			int endBitIndex = (startBit + numOfBits - 1) % 8;
			byte endBitMask = DataBitMaskEnd[endBitIndex];

			// Shifts out the unused low bits of the last byte; a field ending at bit index 3 drops
			// 4 bits.
			int rightShiftBits = 7 - endBitIndex;

			for (int cursor = startByteIndex; cursor <= endByteIndex; ++cursor)
			{
				newValue <<= 8;

				byte tmpByte = BinaryData[MessageHeaderSize + cursor];

				if (cursor == startByteIndex)
				{
					tmpByte &= startBitMask;
				}

				if (cursor == endByteIndex)
				{
					tmpByte &= endBitMask;
				}

				newValue |= tmpByte;
			}

			newValue >>= rightShiftBits;

			return newValue;
		}

		public static RtcmMessage CreateFrom(byte[] rawData, int startIndex, int rawDataLength, Dictionary<int, RtcmMessage> messageDictionary)
		{
			RtcmMessage messageInstance = null;

			if (MaxRawDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (rawDataLength < MinRawDataLength)
			{
				return null;
			}

			UInt16 tmpUInt16 = (UInt16)((rawData[1] << 8) | rawData[2]);
			UInt16 messageLength = (UInt16)(tmpUInt16 & 0x03FF);
			byte versionInfo = (byte)((tmpUInt16 >> 10) & 0x3F);
			// The message type is the first 12 payload bits: all of byte 3 and the high nibble of
			// byte 4.
			UInt16 messageType = (ushort)((rawData[3] << 4 & 0x0FF0) | (rawData[4] >> 4 & 0x0F));
			UInt32 readCrc = (uint)(rawData[rawDataLength - 3] << 16) | (uint)(rawData[rawDataLength - 2] << 8) | (uint)rawData[rawDataLength - 1];
			// The CRC covers the header and the payload length given by the header, and is
			// compared with the last three bytes read high byte first.
			UInt32 calcedCrc = Crc24.CalcFrom(rawData.AsSpan(0, MessageHeaderSize + messageLength));

			// Returns null unless the header length explains the whole input and the CRC matches;
			// a 19-byte payload needs 25 bytes.
			if ((MessageHeaderSize + messageLength + CrcSize) == rawDataLength)
			{ 
				if (readCrc == calcedCrc)
				{
					// An instance already keyed by this type is reused and overwritten; otherwise
					// a new one with the maximum buffer size is created and recorded.
					if (messageDictionary.ContainsKey(messageType))
					{
						messageInstance = messageDictionary[messageType];
						messageInstance.OverwriteWith(rawData, startIndex, rawDataLength, messageLength, versionInfo, messageType);
					}
					else
					{
						messageInstance = new RtcmMessage(MaxRawDataSize, rawData, startIndex, rawDataLength, messageLength, versionInfo, messageType);
						messageDictionary.Add(messageType, messageInstance);
					}
				}
			}
			return messageInstance;
		}
	}
}
