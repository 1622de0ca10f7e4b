/*
 * Frames, serialises and validates AgriBus messages: a 12-byte header, the payload, and a 3-byte
 * CRC over header plus payload. The header holds the preamble, little-endian payload length and
 * message type, function, destination, source and a 32-bit timer stamp. To send, a subclass calls
 * base UpdateBinaryData for the header, fills Payload, then calls UpdateCrc24. To receive,
 * CreateFrom checks length and CRC and loads the shared Singleton; a typed message then copies it
 * with OverWriteWith and decodes it with UpdateFromBinaryData. TimeStamp records the local receive
 * time for the timeout checks.
 */
using Aid.Utility;
using System;

namespace Aid.Messages.AgriBus
{
	public class AgriBusMessage : IBinaryMessage
	{
		public const byte Preamble = 0xAD;
		public const int MessageHeaderSize = 12;
		public const int CrcSize = 3;
		public const int MaxPayloadSize = 65535;
		public const int MinBinaryDataSize = MessageHeaderSize + CrcSize;
		public const int MaxBinaryDataSize = MinBinaryDataSize + MaxPayloadSize;

		public ulong TimeStamp { get; set; }
		public uint DeviceTimeStamp { get; protected set; }
		public virtual int RawDataLength { get; protected set; }
		public virtual int PayloadLength { get; protected set; }
		public MessageTypeEnum MessageType { get; protected set; }
		public MessageFunctionEnum MessageFunction { get; set; }
		public AddressEnum DestinationAddress { get; set; }
		public AddressEnum SourceAddress { get; set; }
		/// <summary>
		/// Holds the whole frame; the spans below are views into it, so writes through them land
		/// directly in this array.
		/// </summary>
		public byte[] BinaryData { get; protected set; }

		protected Span<byte> Header => BinaryData.AsSpan(0, MessageHeaderSize);
		/// <summary>
		/// Payload and Crc positions depend on PayloadLength, which must be set before these views
		/// are used. With a 2-byte payload, Payload is bytes 12–13 and Crc is bytes 14–16.
		/// </summary>
		public Span<byte> Payload => BinaryData.AsSpan(MessageHeaderSize, PayloadLength);
		protected Span<byte> Crc => BinaryData.AsSpan(MessageHeaderSize + PayloadLength, CrcSize);
		protected ReadOnlySpan<byte> CrcCalculationRange => BinaryData.AsSpan(0, MessageHeaderSize + PayloadLength);

		public object SyncRoot { get; } = new object();
		/// <summary>
		/// Default limit used by CheckTimeout(), in the same units as TimerCountUtility.TimerCount.
		/// </summary>
		public uint TimeoutTimeMs { get; protected set; } = 1000;

		/// <summary>
		/// Shared instance reused by each successful CreateFrom, so its contents change on every
		/// such call.
		/// </summary>
		public static AgriBusMessage Singleton { get; } = new AgriBusMessage();

		protected AgriBusMessage()
		{
		}

		protected AgriBusMessage(int payloadSize)
		{
			// The payload must fit the 16-bit length field, 0 to 65535 bytes.
			if ((payloadSize < 0) || (MaxPayloadSize < payloadSize))
			{
				throw new ArgumentOutOfRangeException();
			}

			// The buffer is sized once here as 12 header bytes + payload + 3 CRC bytes, e.g. 17
			// bytes for a 2-byte payload.
			BinaryData = new byte[MinBinaryDataSize + payloadSize];
			PayloadLength = (ushort)payloadSize;
			RawDataLength = MinBinaryDataSize + payloadSize;
		}

		protected AgriBusMessage(int payloadSize, MessageTypeEnum messageType, MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
			: this(payloadSize)
		{
			MessageType = messageType;
			MessageFunction = messageFunction;
			DestinationAddress = dstAddress;
			SourceAddress = srcAddress;
		}

		public virtual void UpdateBinaryData()
		{
			Header[0] = Preamble;
			Header[1] = (byte)(PayloadLength & 0xFF);
			Header[2] = (byte)((PayloadLength >> 8) & 0xFF);
			ushort messageType = (ushort)MessageType;
			Header[3] = (byte)(messageType & 0xFF);
			Header[4] = (byte)((messageType >> 8) & 0xFF);
			Header[5] = (byte)MessageFunction;
			Header[6] = (byte)DestinationAddress;
			Header[7] = (byte)SourceAddress;
			// The local timer count is truncated to 32 bits and written little-endian;
			// UpdateFromBinaryData reads these bytes back as DeviceTimeStamp.
			uint timeStamp = (uint)TimerCountUtility.TimerCount;
			Header[8] = (byte)(timeStamp & 0xFF);
			Header[9] = (byte)((timeStamp >> 8) & 0xFF);
			Header[10] = (byte)((timeStamp >> 16) & 0xFF);
			Header[11] = (byte)((timeStamp >> 24) & 0xFF);
		}

		public void UpdateCrc24()
		{
			// The CRC is stored most significant byte first, unlike the little-endian header
			// fields.
			uint crc = Crc24.CalcFrom(CrcCalculationRange);
			Crc[0] = (byte)((crc >> 16) & 0xFF);
			Crc[1] = (byte)((crc >> 8) & 0xFF);
			Crc[2] = (byte)(crc & 0xFF);
		}

		public virtual void UpdateFromBinaryData()
		{
			// Marks the receive time, which CheckTimeout measures from.
			TimeStamp = TimerCountUtility.TimerCount;
			PayloadLength = (ushort)(Header[1] | (Header[2] << 8));
			DeviceTimeStamp = (uint)(Header[8] | (Header[9] << 8) | (Header[10] << 16)) | ((uint)Header[11] << 24);
			try
			{
				MessageType = (MessageTypeEnum)(Header[3] | (Header[4] << 8));
				MessageFunction = (MessageFunctionEnum)Header[5];
				DestinationAddress = (AddressEnum)Header[6];
				SourceAddress = (AddressEnum)Header[7];
			}
			catch
			{
			}
		}

		public virtual void OverWriteWith(AgriBusMessage msg)
		{
			int copyLength = msg.RawDataLength;
			// Copies at most this message's buffer length. Fields are not re-parsed here, so
			// callers decode afterwards, as AckMessage does with UpdateFromBinaryData.
			if (copyLength > BinaryData.Length)
			{
				copyLength = BinaryData.Length;
			}
			Array.Copy(msg.BinaryData, BinaryData, copyLength);
		}

		public bool CheckTimeout(uint timeoutTimeMs)
		{
			// Elapsed time is the current count minus TimeStamp. With TimeoutTimeMs 1000, a
			// message stamped at 5000 times out once the count reaches 6000.
			return timeoutTimeMs <= (TimerCountUtility.TimerCount - TimeStamp);
		}

		public bool CheckTimeout()
		{
			return CheckTimeout(TimeoutTimeMs);
		}

		public bool Available => !CheckTimeout();

		public static AgriBusMessage CreateFrom(byte[] binaryData, int rawDataLength)
		{
			AgriBusMessage messageInstance = null;

			// Oversized input throws, while input shorter than 15 bytes returns null.
			if (MaxBinaryDataSize < rawDataLength)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (rawDataLength < MinBinaryDataSize)
			{
				return null;
			}

			try
			{
				ReadOnlySpan<byte> header = binaryData.AsSpan(0, MessageHeaderSize);
				ushort payloadLength = (ushort)(header[1] | (header[2] << 8));
				MessageTypeEnum messageType = (MessageTypeEnum)(header[3] | (header[4] << 8));
				MessageFunctionEnum messageFunction = (MessageFunctionEnum)header[5];
				byte dstAddress = header[6];
				byte srcAddress = header[7];
				uint deviceTimeStamp = header[8] | ((uint)header[9] << 8) | ((uint)header[10] << 16) | ((uint)header[11] << 24);
				// The CRC bytes come from the end of the supplied length, but the checked range
				// comes from the header's payload length. A header length that runs past the array
				// makes AsSpan throw, which the outer catch turns into null.
				ReadOnlySpan<byte> crc = binaryData.AsSpan(rawDataLength - CrcSize, CrcSize);
				ReadOnlySpan<byte> crcRange = binaryData.AsSpan(0, MessageHeaderSize + payloadLength);
				uint readCrc = ((uint)crc[0] << 16) | ((uint)crc[1] << 8) | crc[2];
				uint calcedCrc = Crc24.CalcFrom(crcRange);

				// Accepted only when the header length accounts for every byte and the CRC
				// matches; a 2-byte payload needs rawDataLength 17.
				if (((MessageHeaderSize + payloadLength + CrcSize) == rawDataLength) && (readCrc == calcedCrc))
				{
					try
					{
						Singleton.TimeStamp = TimerCountUtility.TimerCount;
						// The caller's array is stored by reference, not copied. It must not be
						// refilled before the data are consumed or copied out with OverWriteWith.
						Singleton.BinaryData = binaryData;
						Singleton.RawDataLength = rawDataLength;
						Singleton.PayloadLength = payloadLength;
						Singleton.MessageType = messageType;
						Singleton.MessageFunction = messageFunction;
						Singleton.DestinationAddress = (AddressEnum)dstAddress;
						Singleton.SourceAddress = (AddressEnum)srcAddress;
						Singleton.DeviceTimeStamp = deviceTimeStamp;
						messageInstance = Singleton;
					}
					catch (Exception)
					{
					}
				}
			}
			catch
			{
			}
			return messageInstance;
		}
	}
}
