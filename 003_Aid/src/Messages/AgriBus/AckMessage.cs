/*
 * Builds and parses the two-byte firmware-update acknowledgement frame on top of AgriBusMessage.
 * UpdateBinaryData writes the shared header, the result code and a zero byte, then the CRC.
 * OverWriteWith copies a received frame in and decodes Result from the first payload byte.
 */
using Aid.Utility;
using System;

namespace Aid.Messages.AgriBus
{
	public class AckMessage : AgriBusMessage
	{
		public const int AckMessagePayloadLength = 2;

		public ResultEnum Result { get; set; }

		/// <summary>
		/// Defaults to a Command frame sent from App to FirmwareUpdate.
		/// </summary>
		public AckMessage()
			: this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.App)
		{
		}

		public AckMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
			: base(AckMessagePayloadLength, MessageTypeEnum.FWUpdate, messageFunction, dstAddress, srcAddress)
		{
		}

		public override void UpdateBinaryData()
		{
			base.UpdateBinaryData();
			// Only the first payload byte carries Result; the second is written as zero.
			Payload[0] = (byte)Result;
			Payload[1] = 0;
			// CRC goes last because it covers the header and both payload bytes written just
			// above.
			UpdateCrc24();
		}

		public override void UpdateFromBinaryData()
		{
			base.UpdateFromBinaryData();
			try
			{
				Result = (ResultEnum)Payload[0];
			}
			catch
			{
			}
		}

		public override void OverWriteWith(AgriBusMessage msg)
		{
			// Frames whose payload length is not 2 are rejected before any bytes are copied.
			if (msg.PayloadLength != AckMessagePayloadLength)
			{
				throw new ArgumentException();
			}
			base.OverWriteWith(msg);
			UpdateFromBinaryData();
		}

		/// <summary>
		/// The underlying type is int, but only the low byte is sent. The second group reuses the
		/// values above, except INVALID_LENGTH and INVALID_FUNCTION, which have no other name.
		/// </summary>
		public enum ResultEnum : int
		{
			NoError = 0,
			CrcError = 1,
			MessageIDError = 2,
			MessageTypeError = 3,
			AddressError = 4,
			CanError = 5,
			StatusError = 6,
			DataError = 7,
			ProcessingError = 8,
			NotAvailableError = 9,
			InactivatedError = 10,

			// Names the settings app uses.
			ACK_OK = NoError,
			INVALID_CHECKSUM = CrcError,
			INVALID_MESSAGE = MessageIDError,
			TYPE_NOT_FOUND = MessageTypeError,
			ADDRESS_NOT_FOUND = AddressError,
			BUSY = StatusError,
			PARAMETER_VALUE_ERROR = DataError,
			OTHER_ERROR = ProcessingError,
			INVALID_ADDRESS = NotAvailableError,
			INVALID_LENGTH = 11,
			INVALID_FUNCTION = 12,
		}
	}
}
