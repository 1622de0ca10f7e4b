/*
 * Decodes a fixed 19-byte RTCM payload of reference-station fields from a 25-byte frame.
 * OverwriteWith copies the frame, then UpdateFromBinryData reads the fields in wire order with
 * GetValue. Because the base constructor calls the virtual OverwriteWith, the data constructor
 * also decodes during construction.
 */
using System;

namespace Aid.Messages.Rtcm
{
	public class StationaryAntennaRefPointNoHeightInfoMessage : RtcmMessage
	{
		public const int PayloadLength = 19;
		/// <summary>
		/// 3-byte header + 19 + 3-byte CRC; the bit widths read below add up to 152 bits, exactly
		/// the 19 payload bytes.
		/// </summary>
		public const int RawDataLength = 25;

		public UInt16 ReferenceStationID { get; set; } // 12 bit
		public byte ReservedForItrfRealizationYear { get; set; } // 6 bit
		public byte GpsIndicator { get; set; } // 1 bit
		public byte GlonassIndicator { get; set; } // 1 bit
		public byte ReservedForGalileoIndicator { get; set; } // 1 bit
		public byte ReferenceStationIndicator { get; set; } // 1 bit
		public UInt64 AntennaReferencePointEcefX { get; set; } // 38 bit
		public byte ReceiverOscillatorIndicator { get; set; } // 1 bit
		public UInt64 AntennaReferencePointEcefY { get; set; } // 38 bit
		public byte QuarterCycleIndicator { get; set; } // 2 bit
		public UInt64 AntennaReferencePointEcefZ { get; set; } // 38 bit

		public StationaryAntennaRefPointNoHeightInfoMessage()
			: base(RawDataLength)
		{
		}

		public StationaryAntennaRefPointNoHeightInfoMessage(byte[] rawData, int startIndex, int rawDataLength, int messageLength, byte versionInfo, ushort messageType)
			: base(RawDataLength, rawData, startIndex, rawDataLength, messageLength, versionInfo, messageType)
		{
		}

		public override void OverwriteWith(byte[] rawData, int startIndex, int rawDataLength, int messageLength, byte versionInfo, ushort messageType)
		{
			base.OverwriteWith(rawData, startIndex, rawDataLength, messageLength, versionInfo, messageType);
			UpdateFromBinryData();
		}

		public void UpdateFromBinryData()
		{
			ResetDecodeBitCursor();
			// The first 12 bits are the message type, already held in MessageType, so they are
			// skipped.
			GetValue(12);
			ReferenceStationID = (ushort)GetValue(12);
			ReservedForItrfRealizationYear = (byte)GetValue(6);
			GpsIndicator = (byte)GetValue(1);
			GlonassIndicator = (byte)GetValue(1);
			ReservedForGalileoIndicator = (byte)GetValue(1);
			ReferenceStationIndicator = (byte)GetValue(1);
			// The ECEF coordinates are kept as raw 38-bit fields, with no sign handling or
			// scaling.
			AntennaReferencePointEcefX = GetValue(38);
			ReceiverOscillatorIndicator = (byte)GetValue(1);
			// This single bit between X and Y is read and discarded.
			GetValue(1);
			AntennaReferencePointEcefY = GetValue(38);
			QuarterCycleIndicator = (byte)GetValue(2);
			AntennaReferencePointEcefZ = GetValue(38);
		}
	}
}
