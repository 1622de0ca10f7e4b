/*
 * Reads a mean accuracy value and two status bytes from a record with a 48-byte payload.
 * OverWriteWith validates the message type, the payload length and six header bytes, copies 63
 * bytes on a match, then always reparses.
 */
using System;

namespace Aid.AgriBusGTools
{
	public class UbxNavSvinMessage : AgriBusMessage
	{
		/// <summary>
		/// UBXヘッダサイズ
		/// </summary>
		public const int UBX_HEADER_SIZE = 6;
		/// <summary>
		/// UBX-NAV-SVINメッセージのペイロード部のサイズ、byte単位
		/// </summary>
		public const ushort UBXNAVSVIN_MESSAGE_LENGTH = 48;
		/// <summary>
		/// UBX-NAV-SVINメッセージ全体のサイズ、byte単位
		/// </summary>
		public const int UBXNAVSVIN_MESSAGE_BINARY_SIZE = 63;

		public uint MeanAcc { get; set; }
		public byte Valid { get; set; }
		public byte Active { get; set; }

		public UbxNavSvinMessage() : base(UBXNAVSVIN_MESSAGE_LENGTH)
		{
			this.PayloadLength = UBXNAVSVIN_MESSAGE_LENGTH;
		}

		public override void UpdateBinaryData()
		{}

		public override void UpdateFromBinaryData()
		{
			base.UpdateFromBinaryData();

			// Any exception, such as one from a buffer shorter than 56 bytes, is swallowed, which
			// leaves the properties from the last successful read or only partly updated.
			try
			{
				// MeanAcc is assembled little-endian from bytes 46-49, which is payload offset 28
				// when the payload starts at 18; bytes 0x10 0x27 0x00 0x00 give 10000. Valid and
				// Active come from payload offsets 36 and 37.
				this.MeanAcc = (uint)(this.BinaryData[46]
									 | this.BinaryData[47] << 8
									 | this.BinaryData[48] << 16
									 | this.BinaryData[49] << 24);
				this.Valid = this.BinaryData[54];
				this.Active = this.BinaryData[55];
			}
			catch {}
		}

		public override void OverWriteWith(AgriBusMessage msg)
		{
			if (msg.MessageType != MsgTypeEnum.SerialData)
			{
				throw new ArgumentException();
			}
			else
			{
				if (msg.PayloadLength != UBXNAVSVIN_MESSAGE_LENGTH)
				{
					throw new ArgumentException();
				}
				else
				{
					if (msg.BinaryData[12 + 0] == 0xb5
						&& msg.BinaryData[12 + 1] == 0x62
						&& msg.BinaryData[12 + 2] == 0x01
						&& msg.BinaryData[12 + 3] == 0x3B
						&& msg.BinaryData[12 + 4] == 0x28
						&& msg.BinaryData[12 + 5] == 0x00
						)
					{
						for (int i = 0; i < UBXNAVSVIN_MESSAGE_BINARY_SIZE; i++)
						{
							this.BinaryData[i] = msg.BinaryData[i];
						}
					}
				}
			}

			this.UpdateFromBinaryData();
		}
	}
}
