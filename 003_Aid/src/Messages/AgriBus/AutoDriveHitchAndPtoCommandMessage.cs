/*
 * Encodes a 16-byte AutoDrive hitch and PTO command from App to AutoDrive. The payload holds two
 * hitch-position bytes and two filler bytes, then a 6-byte block each for the front and rear PTO
 * (speed, engagement, mode, eco mode, filler). Nothing reaches BinaryData until UpdateBinaryData
 * runs, which fills the header, the payload and the CRC in that order.
 */
using Aid.Utility;
using System;

namespace Aid.Messages.AgriBus
{
	public class AutoDriveHitchAndPtoCommandMessage : AgriBusMessage
	{
		public const int AutoDriveHitchAndPtoCommandMessagePayloadLength = 16;

		public bool FrontHitchAvailable { get; set; }
		public float FrontHitchPosition { get; set; }
		public bool RearHitchAvailable { get; set; }
		public float RearHitchPosition { get; set; }
		public float FrontPtoSpeed { get; set; }
		public float RearPtoSpeed { get; set; }
		/// <summary>
		/// With these DontCare defaults, a new command leaves PTO engagement, mode and eco mode
		/// unspecified unless they are set.
		/// </summary>
		public AutoDrivePtoEngagementCommandEnum FrontPtoEngagement { get; set; } = AutoDrivePtoEngagementCommandEnum.DontCare;
		public AutoDrivePtoModeCommandEnum FrontPtoMode { get; set; } = AutoDrivePtoModeCommandEnum.DontCare;
		public AutoDrivePtoEcoModeCommandEnum FrontPtoEcoMode { get; set; } = AutoDrivePtoEcoModeCommandEnum.DontCare;
		public AutoDrivePtoEngagementCommandEnum RearPtoEngagement { get; set; } = AutoDrivePtoEngagementCommandEnum.DontCare;
		public AutoDrivePtoModeCommandEnum RearPtoMode { get; set; } = AutoDrivePtoModeCommandEnum.DontCare;
		public AutoDrivePtoEcoModeCommandEnum RearPtoEcoMode { get; set; } = AutoDrivePtoEcoModeCommandEnum.DontCare;

		public AutoDriveHitchAndPtoCommandMessage()
			: base(AutoDriveHitchAndPtoCommandMessagePayloadLength, MessageTypeEnum.AutoDriveHitchAndPtoCommand, MessageFunctionEnum.Command, AddressEnum.AutoDrive, AddressEnum.App)
		{
		}

		public override void UpdateBinaryData()
		{
			base.UpdateBinaryData();

			byte frontHitch;
			if (FrontHitchAvailable)
			{
				// The position percent passes through Calc.TrimValue with bounds 0 and 100 and is
				// then scaled by 2.5 to fit a byte: 40 gives 100, 100 gives 250.
				frontHitch = (byte)(Calc.TrimValue<float>(FrontHitchPosition, 0f, 100f) * 2.5);
			}
			else
			{
				// 0xFF marks an unavailable hitch in place of a position.
				frontHitch = 0xFF;
			}
			Payload[0] = frontHitch;

			byte rearHitch;
			if (RearHitchAvailable)
			{
				rearHitch = (byte)(Calc.TrimValue<float>(RearHitchPosition, 0f, 100f) * 2.5);
			}
			else
			{
				rearHitch = 0xFF;
			}
			Payload[1] = rearHitch;
			// Bytes 2 and 3 are filler, set to 0xFF.
			Payload[2] = 0xFF;
			Payload[3] = 0xFF;

			// The speed magnitude is scaled by 8 and bounded to 64255 through Calc.TrimValue, so
			// 540 gives 4320. BitConverter uses the machine's byte order (low byte first on
			// little-endian hosts) for bytes 4–5.
			byte[] frontPtoSpeedBytes = BitConverter.GetBytes(Calc.TrimValue<ushort>((ushort)(Math.Abs(FrontPtoSpeed) * 8f), 0, 64255));
			frontPtoSpeedBytes.CopyTo(Payload.Slice(4));
			Payload[6] = (byte)FrontPtoEngagement;
			Payload[7] = (byte)FrontPtoMode;
			Payload[8] = (byte)FrontPtoEcoMode;
			Payload[9] = 0xFF;

			// The rear block mirrors the front block at bytes 10–15.
			byte[] rearPtoSpeedBytes = BitConverter.GetBytes(Calc.TrimValue<ushort>((ushort)(Math.Abs(RearPtoSpeed) * 8f), 0, 64255));
			rearPtoSpeedBytes.CopyTo(Payload.Slice(10));
			Payload[12] = (byte)RearPtoEngagement;
			Payload[13] = (byte)RearPtoMode;
			Payload[14] = (byte)RearPtoEcoMode;
			Payload[15] = 0xFF;

			UpdateCrc24();
		}
	}
}
