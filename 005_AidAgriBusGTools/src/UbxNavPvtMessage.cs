/*
 * Parses a fixed-layout position, velocity and time record held in the inherited BinaryData buffer
 * into GNSS status, satellite count, dilution, heading and velocity properties. OverWriteWith is
 * the entry point. It checks the source message type, the payload length and six header bytes at
 * offset 12. On a match it copies the first 115 bytes, and it then always calls
 * UpdateFromBinaryData, which reads fields at fixed offsets from the payload start. The buffer is
 * the only state the two methods share, and the properties change only when UpdateFromBinaryData
 * runs.
 */
using System;
using Aid.Geometry;

namespace Aid.AgriBusGTools
{
	public class UbxNavPvtMessage : AgriBusMessage
	{
		/// <summary>
		/// UBXヘッダサイズ
		/// </summary>
		public const int UBX_HEADER_SIZE = 6;
		/// <summary>
		/// UBX-NAV-PVTメッセージのペイロード部のサイズ、byte単位
		/// </summary>
		public const ushort UBXNAVPVT_MESSAGE_LENGTH = 100;
		/// <summary>
		/// UBX-NAV-PVTメッセージ全体のサイズ、byte単位
		/// </summary>
		public const int UBXNAVPVT_MESSAGE_BINARY_SIZE = 115;

		/// <summary>
		/// GNSSの状態
		/// </summary>
		/// <remarks>
		/// <para>
		/// 0:fix無し、1:シングル、2:DGPS、3:PPS、4:固定解、5:フロート解
		/// </para>
		/// <para>
		/// gnssFixOk = FLAGSのbit0
		/// carrSoln = FLAGSのビット[7:6]
		/// </para>
		/// <para>
		/// gnssFixOk = 0: GNSSStatus = 0
		/// gnssFixOk = 1:
		/// ->carrSoln = 0: GNSSStatus = 1 or 2
		/// ->carrSoln = 1: GNSSStatus = 5
		/// ->carrSoln = 2: GNSSStatus = 4
		/// </para>
		/// </remarks>
		public int GnssStatus { get; private set; }
		/// <summary>
		/// 利用可能な衛星の数
		/// </summary>
		public byte NumOfSats { get; private set; }
		/// <summary>
		/// 水平PDOP (dimensionless)
		/// </summary>
		public float Hdop { get; private set; }
		/// <summary>
		/// 進行方位 (deg)
		/// </summary>
		public float Heading { get; private set; }
		/// <summary>
		/// 絶対速度
		/// </summary>
		public float Velocity { get; private set; }
		/// <summary>
		/// ３次元速度ベクトル (m/s)
		/// </summary>
		/// <remarks>
		/// ３成分とも正の値で各軸プラス方向への速度を示す。
		/// </remarks>
		public Vector3 VelocityVector { get; private set; }
		/// <summary>
		/// 水平方向の自己宣言精度推定値 (mm)
		/// </summary>
		public uint HorizontalAccuracyEstimate { get; private set; }
		/// <summary>
		/// RTK解状態
		/// </summary>
		/// <remarks>
		/// ０：単独解、1：浮動小数点解、2：RTK固定解
		/// </remarks>
		public byte CarrSoln { get; private set; }

		public UbxNavPvtMessage() : base(UBXNAVPVT_MESSAGE_LENGTH)
		{
			this.PayloadLength = UBXNAVPVT_MESSAGE_LENGTH;
		}

		public override void UpdateBinaryData()
		{}

		public override void UpdateFromBinaryData()
		{
			base.UpdateFromBinaryData();

			// The payload starts at byte 18, which is the 12 bytes before the UBX header plus the
			// 6-byte header. Every offset below is relative to p, and BitConverter reads the
			// fields in the host's byte order.
			int p = UBX_HEADER_SIZE + 12;

			uint iTow = BitConverter.ToUInt32(this.BinaryData, p);
			ushort year = BitConverter.ToUInt16(this.BinaryData, p + 4);
			byte month = this.BinaryData[p + 6];
			byte day = this.BinaryData[p + 7];

			byte hour = this.BinaryData[p + 8];
			byte min = this.BinaryData[p + 9];
			byte sec = this.BinaryData[p + 10];
			byte valid = this.BinaryData[p + 11];

			uint tAcc = BitConverter.ToUInt32(this.BinaryData, p + 12);
			uint nano = BitConverter.ToUInt32(this.BinaryData, p + 16);

			byte fixType = this.BinaryData[p + 20];
			byte flags = this.BinaryData[p + 21];
			byte flags2 = this.BinaryData[p + 22];
			byte numSv = this.BinaryData[p + 23];

			int lon = BitConverter.ToInt32(this.BinaryData, p + 24);
			int lat = BitConverter.ToInt32(this.BinaryData, p + 28);
			int height = BitConverter.ToInt32(this.BinaryData, p + 32);
			int hMSL = BitConverter.ToInt32(this.BinaryData, p + 36);

			uint hAcc = BitConverter.ToUInt32(this.BinaryData, p + 40);
			uint vAcc = BitConverter.ToUInt32(this.BinaryData, p + 44);

			int velNorth = BitConverter.ToInt32(this.BinaryData, p + 48);
			int velEast = BitConverter.ToInt32(this.BinaryData, p + 52);
			int velDown = BitConverter.ToInt32(this.BinaryData, p + 56);
			int gndSpeed = BitConverter.ToInt32(this.BinaryData, p + 60);

			int headMot = BitConverter.ToInt32(this.BinaryData, p + 64);
			uint sAcc = BitConverter.ToUInt32(this.BinaryData, p + 68);
			uint headAcc = BitConverter.ToUInt32(this.BinaryData, p + 72);
			ushort pDOP = BitConverter.ToUInt16(this.BinaryData, p + 76);

			int headVeh = BitConverter.ToInt32(this.BinaryData, p + 84);
			short magDec = BitConverter.ToInt16(this.BinaryData, p + 88);
			ushort magAcc = BitConverter.ToUInt16(this.BinaryData, p + 90);

			// Flag bit layout: bit 0 is fix OK, bit 1 differential, bits 2-4 power-save state, bit
			// 5 vehicle heading valid, and bits 7:6 carrier solution. For example, flags 0x83
			// gives gnssFixOk 1, diffSoln 1 and carrSoln 2.
			int gnssFixOk = flags & 0x01;						// gnssFixOKフラグ
			int diffSoln = (flags >> 1) & 0x01;					// diffSolnフラグ
			int carrSoln = (flags >> 6) & 0x03;				// carrSolnフラグ
			int headVehValid = (flags >> 5) & 0x01;			// headVehValidフラグ
			int psmState = (flags >> 2) & 0x07;			// psmStateフラグ

			// Raw integers are scaled here: pDOP 150 gives 1.5. The vector is (east, north, up) in
			// m/s because down is negated, so velDown 500 mm/s yields z = -0.5.
			float hdop = pDOP / 100.0f;							// 水平PDOP
			this.VelocityVector = new Vector3(velEast / 1000.0, velNorth / 1000.0, -velDown / 1000.0);	// ３次元速度ベクトル
			float velocity = gndSpeed / 1000.0f;					// 絶対速度
			// headMot is in units of 1e-5 degree, so 9000000 gives 90.0, and Heading stores the
			// negation, -90.0.
			float heading = headMot / 100000f;					// 進行方位
			this.NumOfSats = numSv;
			this.Hdop = hdop;
			this.Heading = -heading;
			this.Velocity = velocity;
			this.HorizontalAccuracyEstimate = hAcc;
			this.CarrSoln = (byte)carrSoln;

			// carrSoln takes priority over diffSoln. With fix OK, carrSoln 2 gives 4 and carrSoln
			// 1 gives 5; otherwise diffSoln 1 gives 2, and anything else, including carrSoln 3,
			// stays 1. For example, flags 0x03 gives 2.
			int gnss_status = 0;
			// gnssFixOk == 0 のとき
			if (gnssFixOk == 0)
			{
				gnss_status = 0;    // gnssFixOKフラグだけで判断
			}

			// gnssFixOk == 1 のとき
			else
			{
				// 基準局付き（相対測位）確認
				gnss_status = 1;

				// RTK解状態確認
				if (carrSoln == 2)
					gnss_status = 4;
				else if (carrSoln == 1)
					gnss_status = 5;

				// DGPSかどうか
				else if (diffSoln == 1)
					gnss_status = 2;
			}
			this.GnssStatus = gnss_status;
		}

		public override void OverWriteWith(AgriBusMessage msg)
		{
			// Throws ArgumentException for a non-serial message or a payload length other than
			// 100. A header mismatch throws nothing and leaves the buffer unchanged, so the
			// reparse below recomputes the properties from the previous contents.
			if (msg.MessageType != MsgTypeEnum.SerialData)
			{
				throw new ArgumentException();
			}
			else
			{
				if (msg.PayloadLength != UBXNAVPVT_MESSAGE_LENGTH)
				{
					throw new ArgumentException();
				}
				else
				{
					if (msg.BinaryData[12 + 0] == 0xb5
					 && msg.BinaryData[12 + 1] == 0x62
					 && msg.BinaryData[12 + 2] == 0x01
					 && msg.BinaryData[12 + 3] == 0x07
					 && msg.BinaryData[12 + 4] == 0x5c
					 && msg.BinaryData[12 + 5] == 0x00
					)
					{
						// msg.BinaryData must hold at least 115 bytes, or the copy throws
						// IndexOutOfRangeException.
						for (int i = 0; i < UBXNAVPVT_MESSAGE_BINARY_SIZE; i++)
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
