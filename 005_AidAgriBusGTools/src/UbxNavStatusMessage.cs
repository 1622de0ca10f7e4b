/*
 * Extracts the carrier solution state from a short status record. OverWriteWith validates the
 * message type, a 24-byte payload length and six header bytes at offset 12. On a match it copies
 * 39 bytes, and it always reparses the buffer.
 */
using System;

namespace Aid.AgriBusGTools
{
	public class UbxNavStatusMessage : AgriBusMessage
	{
		/// <summary>
		/// UBXヘッダサイズ
		/// </summary>
		public const int UBX_HEADER_SIZE = 6;
		/// <summary>
		/// UBX-NAV-STATUSメッセージのペイロード部のサイズ、byte単位
		/// </summary>
		public const ushort UBXNAVSTATUS_MESSAGE_LENGTH = 24;
		/// <summary>
		/// UBX-NAV-STATUSメッセージ全体のサイズ、byte単位
		/// </summary>
		public const int UBXNAVSTATUS_MESSAGE_BINARY_SIZE = 39;

		/// <summary>
		/// 搬送波位相解の状態
		/// </summary>
		/// <returns>
		/// carrSol == 0 ... Not available 
		/// carrSol == 1 ... Floating ambiguities
		/// carrSol == 2 ... Fixed ambiguities
		/// </returns>
		public byte CarrSoln { get; set; }

		public UbxNavStatusMessage() : base(UBXNAVSTATUS_MESSAGE_LENGTH)
		{
			this.PayloadLength = UBXNAVSTATUS_MESSAGE_LENGTH;
		}

		public override void UpdateBinaryData()
		{}

		public override void UpdateFromBinaryData()
		{
			base.UpdateFromBinaryData();

			// Index 25 is payload byte 7, since the payload starts at 18. Bits 7:6 are masked and
			// shifted, so 0x80 gives 2 and 0x40 gives 1.
			this.CarrSoln = (byte)((this.BinaryData[UBX_HEADER_SIZE + 19] & 0xC0) >> 6);
		}

		public override void OverWriteWith(AgriBusMessage msg)
		{
			if (msg.MessageType != MsgTypeEnum.SerialData)
			{
				throw new ArgumentException();
			}
			else
			{
				if (msg.PayloadLength != UBXNAVSTATUS_MESSAGE_LENGTH)
				{
					throw new ArgumentException();
				}
				else
				{
					// A header mismatch throws nothing; the old buffer is reparsed unchanged.
					if (msg.BinaryData[12 + 0] == 0xb5
					 && msg.BinaryData[12 + 1] == 0x62
					 && msg.BinaryData[12 + 2] == 0x01
					 && msg.BinaryData[12 + 3] == 0x03
					 && msg.BinaryData[12 + 4] == 0x10
					 && msg.BinaryData[12 + 5] == 0x00
					 )
					{
						for (int i = 0; i < UBXNAVSTATUS_MESSAGE_BINARY_SIZE; i++)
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
