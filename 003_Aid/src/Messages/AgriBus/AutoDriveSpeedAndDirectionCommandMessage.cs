/*
 * Encodes the 8-byte AutoDrive speed and direction command: a direction byte, a filler, a 16-bit
 * speed and four filler bytes, followed by the CRC.
 */
using Aid.Utility;
using System;

namespace Aid.Messages.AgriBus
{
	public class AutoDriveSpeedAndDirectionCommandMessage : AgriBusMessage
	{
		public const int AutoDriveSpeedAndDirectionCommandMessagePayloadLength = 8;

		public float Speed { get; set; }
		public AutoDriveDirectionEnum Direction { get; set; } = AutoDriveDirectionEnum.NotAvailable;

		public AutoDriveSpeedAndDirectionCommandMessage()
			: base(AutoDriveSpeedAndDirectionCommandMessagePayloadLength, MessageTypeEnum.AutoDriveSpeedAndDirectionCommand, MessageFunctionEnum.Command, AddressEnum.AutoDrive, AddressEnum.App)
		{
		}

		public override void UpdateBinaryData()
		{
			base.UpdateBinaryData();

			Payload[0] = (byte)Direction;
			Payload[1] = 0xFF;

			// The speed magnitude is kept in thousandths, so 1.5 gives 1500, then bounded to
			// 64255; the sign is dropped because Direction carries it.
			ushort speedValue = (ushort)(Math.Abs(Speed) * 1000f);
			speedValue = Calc.TrimValue<ushort>(speedValue, 0, 64255);
			// With no direction available, the speed field is forced to 0xFFFF whatever Speed
			// holds.
			if (Direction == AutoDriveDirectionEnum.NotAvailable)
			{
				speedValue = 0xFFFF;
			}
			byte[] speedBytes = BitConverter.GetBytes(speedValue);
			speedBytes.CopyTo(Payload.Slice(2));
			Payload[4] = 0xFF;
			Payload[5] = 0xFF;
			Payload[6] = 0xFF;
			Payload[7] = 0xFF;

			UpdateCrc24();
		}
	}
}
