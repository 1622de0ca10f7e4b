/*
 * Decodes a satellite list record from the inherited BinaryData buffer into a header (time,
 * version, count) and a preallocated array of per-satellite entries. From these it derives how
 * many satellites are in use and their mean signal strength. OverWriteWith checks the message type
 * and four header bytes, copies 3091 bytes on a match and always reparses. UpdateFromBinaryData
 * fills the first NumOfSats entries from consecutive 12-byte blocks and marks the rest invalid.
 * The 255 entries are created once in the constructor and reused on every parse, so a caller
 * holding an entry sees it change.
 */
using System;
using Aid.Navigation;

namespace Aid.AgriBusGTools
{
	public class UbxNavSatMessage : AgriBusMessage
	{
		/// <summary>
		/// UBXヘッダサイズ
		/// </summary>
		public const int UBX_HEADER_SIZE = 6;
		/// <summary>
		/// UBX-NAV-SATの利用可能な衛星数の最大値
		/// </summary>
		public const byte UBX_MAX_NUM_OF_SATS = 255;
		/// <summary>
		/// UBX-NAV-SATメッセージのペイロード部のサイズ、byte単位
		/// </summary>
		public const ushort UBXNAVSAT_MESSAGE_LENGTH = 3076;
		/// <summary>
		/// UBX-NAV-SATメッセージ全体のサイズ、byte単位
		/// </summary>
		public const int UBXNAVSAT_MESSAGE_BINARY_SIZE = 3091;

		/// <summary>
		/// GPS時刻
		/// </summary>
		public UInt32 iTOW { get; private set; }
		/// <summary>
		/// メッセージバージョン
		/// </summary>
		public byte Version { get; private set; }
		/// <summary>
		/// 利用可能な衛星の数
		/// </summary>
		public byte NumOfSats { get; private set; }
		/// <summary>
		/// 繰り返し部から読み込んだ情報から推定した現在利用可能な衛星数
		/// </summary>
		public Int32	AvailableSats { get; private set; }
		/// <summary>
		/// 繰り返し部から読み込んだ情報から算出した利用可能衛星の搬送波強度の平均値
		/// </summary>
		public byte? AverageCarrerToNoiseRatio { get; private set; }

		/// <summary>
		/// 繰り返し部の最大サイズの確保
		/// </summary>
		public UbxNavSatInfo[] SatInfo { get; } = new UbxNavSatInfo[UBX_MAX_NUM_OF_SATS];

		public UbxNavSatMessage() : base(UBXNAVSAT_MESSAGE_LENGTH)
		{
			this.PayloadLength = UBXNAVSAT_MESSAGE_LENGTH;
			for (int i = 0; i < SatInfo.Length; i++)
			{
				SatInfo[i] = new UbxNavSatInfo();
			}
		}

		public override void UpdateBinaryData()
		{}

		public override void UpdateFromBinaryData()
		{
			base.UpdateFromBinaryData();

			int p = UBX_HEADER_SIZE + 12;

			iTOW = BitConverter.ToUInt32(this.BinaryData, p);
			Version = this.BinaryData[p + 4];
			NumOfSats = this.BinaryData[p + 5];
			// NumOfSats is a byte, so it never exceeds 255 and num_of_sats always equals it; this
			// value bounds how many blocks are read.
			int num_of_sats = (UBX_MAX_NUM_OF_SATS >= NumOfSats) ? NumOfSats : UBX_MAX_NUM_OF_SATS;

			// 利用可能な衛星の数と搬送波強度の合計を数える
			int additCntSats = 0;
			int additCntSnrValues = 0;

			for (int i = 0; i < SatInfo.Length; i++)
			{
				UbxNavSatInfo ubxNavSatInfo = SatInfo[i];
				if (i < num_of_sats)
				{
					// Blocks start 8 bytes into the payload and are 12 bytes each, so entry 2
					// reads from 18 + 8 + 24 = 50.
					ubxNavSatInfo.UpdateFromBinaryData(this.BinaryData, p + 8 + i * 12);
					if (ubxNavSatInfo.Available)
					{
						additCntSats++;
						additCntSnrValues += ubxNavSatInfo.CarrerToNoiseRatio;
					}
				}
				else
				{
					// Entries past the count are only flagged invalid; their other properties keep
					// the values from an earlier parse.
					ubxNavSatInfo.IsValid = false;
					continue;
				}
			}
			// 利用可能な衛星が無い場合
			if (additCntSats == 0)
			{
				AvailableSats = 0;
				AverageCarrerToNoiseRatio = null;
			}
			// 利用可能な衛星が1つで、GNSS-IDが0xff、Flagsが0xffffffffの場合、その衛星IDを衛星数とする。
			else if (additCntSats == 1 && SatInfo[0].GnssId == 0xff && SatInfo[0].Flags == 0xffffffff)
			{
				AvailableSats = SatInfo[0].SatelliteId;
				AverageCarrerToNoiseRatio = (byte)(SatInfo[0].CarrerToNoiseRatio);
			}
			// それ以外の場合は利用可能な衛星の数
			else
			{
				AvailableSats = additCntSats;
				// Integer division truncates: three used satellites with C/N0 values of 40, 41 and
				// 45 sum to 126 and give 42.
				AverageCarrerToNoiseRatio = (byte)(additCntSnrValues / additCntSats);
			}
		}

		public override void OverWriteWith(AgriBusMessage msg)
		{
			if (msg.MessageType != MsgTypeEnum.SerialData)
			{
				throw new ArgumentException();
			}
			else
			{
				// Only four header bytes are compared here and the payload length is not checked.
				// msg.BinaryData must hold at least 3091 bytes for the copy to succeed.
				if (msg.BinaryData[12 + 0] == 0xb5
				 && msg.BinaryData[12 + 1] == 0x62
				 && msg.BinaryData[12 + 2] == 0x01
				 && msg.BinaryData[12 + 3] == 0x35
				)
				{
					for (int i = 0; i < UBXNAVSAT_MESSAGE_BINARY_SIZE; i++)
					{
						this.BinaryData[i] = msg.BinaryData[i];
					}
				}
			}

			this.UpdateFromBinaryData();
		}

		/// <summary>
		/// UBX-NAV-SATメッセージの詳細情報
		/// </summary>
		public class UbxNavSatInfo : GnssSatelliteInfo
		{
			/// <summary>
			/// GNSS-ID
			/// </summary>
			public byte GnssId { get; private set; }
			/// <summary>
			/// 擬似距離測定残差
			/// </summary>
			public Int16 PseudorangeResidual { get; private set; }
			/// <summary>
			/// フラグ
			/// 下位3ビット：品質インジケータ、ビット3：航法解に使用
			/// </summary>
			public UInt32 Flags { get; private set; }

			/// <summary>
			/// 品質インジケータ
			/// </summary>
			/// <returns>
			/// Flagsの下位3ビットの値 (0～7)
			/// </returns>
			public int QualityIndicator	=> (int)Flags & 0x07;

			/// <summary>
			/// 取得SVを分析に使用したかどうか
			/// </summary>
			/// <returns>
			/// true  : 取得SVを分析に使用
			/// false : 取得SVを分析に使わない
			/// </returns>
			public bool SvUsed => (Flags & 8) != 0;

			/// <summary>
			/// 利用可能であると認められるステータスを返す
			/// </summary>
			/// <returns>
			/// true  : SVは利用可能である。
			/// false : SVは利用不可能である。
			/// </returns>
			public bool Available => SvUsed;

			/// <summary>
			/// Reads one 12-byte block: GnssId at 0, SatelliteId at 1, C/N0 at 2, signed elevation
			/// at 3, azimuth and residual as 16-bit values at 4 and 6, and flags at 8. For example,
			/// Flags 0x0C gives QualityIndicator 4 and SvUsed true, so Available is also true.
			/// </summary>
			public void UpdateFromBinaryData(byte[] binaryData, int startIndex)
			{
				IsValid = true;
				GnssId = binaryData[startIndex + 0];
				SatelliteId = binaryData[startIndex + 1];
				CarrerToNoiseRatio = binaryData[startIndex + 2];
				Elevation = (sbyte)binaryData[startIndex + 3];
				Azimuth = BitConverter.ToInt16(binaryData, startIndex + 4);
				PseudorangeResidual = BitConverter.ToInt16(binaryData, startIndex + 6);
				Flags = BitConverter.ToUInt32(binaryData, startIndex + 8);
			}
		}
	}
}
