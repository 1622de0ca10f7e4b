/*
 * Builds and parses the framed binary messages sent to and received from the device. Each frame is
 * a 12-byte header, then the payload, then a 3-byte CRC24. Senders create an instance with a
 * payload length, fill payload bytes from index 12, then call UpdateBinaryData and UpdateCrc24 in
 * that order. Received bytes go through CreateFrom, which checks the length and CRC and returns
 * the shared Singleton filled with the decoded header. Subclasses override UpdateBinaryData,
 * UpdateFromBinaryData and OverWriteWith to handle their own fixed-size payloads.
 */
using AgriBusConnectCommons;
using Aid.Geometry;
using Aid.Rtcm;
using Aid.Utility;

using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// メッセージクラス
    /// </summary>
    public class AgriBusMessage : IBinaryMessage
    {     
        /// <summary>
        /// 受信時のタイムスタンプ
        /// </summary>
        public ulong TimeStamp { get; set; }

        /// <summary>
        /// デバイス側のタイムスタンプ
        /// </summary>
        public uint DeviceTimeStamp { get; set; }

        /// <summary>
        /// First header byte of every frame, written by UpdateBinaryData at index 0. CreateFrom
        /// does not read it back, so it is not checked on receive.
        /// </summary>
        public const byte PREAMBLE = 0xAD;

        /// <summary>
        /// 生データ長
        /// </summary>
        public virtual ushort RawDataLength { get; set; }

        /// <summary>
        /// メッセージ＝＞ヘッダ部サイズ(単位：バイト)
        /// </summary>
        public const int HEADER_SIZE = (2 + 2 + 2 + 2 + 4);

        /// <summary>
        /// メッセージ＝＞CRCサイズ(単位：バイト)
        /// </summary>
        public const int CRC_SIZE = (3);

        /// <summary>
        ///  最大ペイロードサイズ
        /// </summary>
        public const int MAX_PAYLOAD_LENGTH = 0x010000;

        /// <summary>
        /// 最小メッセージサイズ
        /// </summary>
        public const int MIN_BINARY_DATASIZE = HEADER_SIZE + CRC_SIZE;

        /// <summary>
        ///  最大メッセージサイズ
        /// </summary>
        public const int MAX_BINARY_DATASIZE = HEADER_SIZE + MAX_PAYLOAD_LENGTH + CRC_SIZE;

        /// <summary>
        ///  ペイロードサイズを設定・取得する。
        /// </summary>
        public ushort PayloadLength { get; set; }

        /// <summary>
        /// メッセージタイプを設定・取得する。
        /// </summary>
        public MsgTypeEnum MessageType { set; get; }

        /// <summary>
        /// メッセージ機能指示情報を設定・取得する。
        /// </summary>
        public MsgFuncEnum MessageFunction { set; get; }

        /// <summary>
        /// 宛先アドレス（送信先）を設定・取得する。
        /// </summary>
        public AddressEnum DestinationAddress { set; get; }

        /// <summary>
        /// 送信元アドレスを設定・取得する。
        /// </summary>
        public AddressEnum SourceAddress { set; get; }

        /// <summary>
        /// 生成したオブジェクトをバイナリデータに変換したものを格納するbyte型配列。
        /// </summary>
        public byte[] BinaryData { get; set; } = null;

        /// <summary>
        /// バイナリデータを持たないオブジェクトを作成する。
        /// </summary>
        public AgriBusMessage()
        {
        }

        /// <summary>
        /// ペイロード長を指定してメッセージを作成する。
        /// </summary>
        /// <param name="payloadLength"></param>
        public AgriBusMessage(int payloadLength)
        {
            // Check an exceedance of data size.
            if (payloadLength < 0 || MAX_PAYLOAD_LENGTH < payloadLength)
            {
                // 論理的には起こってはいけないので特に現地での引っ掛けはしない。
                throw new ArgumentOutOfRangeException();
            }

            // The buffer holds header, payload and CRC together. For example, a payload of 8 gives
            // 12 + 8 + 3 = 23 bytes, and a payload of 0 gives the 15-byte minimum.
            BinaryData = new byte[MIN_BINARY_DATASIZE + payloadLength];
        }

        /// <summary>
        ///  ヘッダ情報を指定してメッセージを作成する。
        /// </summary>
        /// <param name="payloadLength"></param>
        /// <param name="msgType"></param>
        /// <param name="msgFunc"></param>
        /// <param name="dstAddress"></param>
        /// <param name="srcAddress"></param>
        public AgriBusMessage(ushort payloadLength, MsgTypeEnum msgType, MsgFuncEnum msgFunc, AddressEnum dstAddress, AddressEnum srcAddress)
            : this(payloadLength)
        {
            // Create new message instance with its class member values.

            PayloadLength = payloadLength;  // ペイロード長を設定する。

            // メッセージタイプ
            MessageType = msgType;

            // メッセージファンクション
            MessageFunction = msgFunc;

            // 宛先アドレス
            DestinationAddress = dstAddress;

            // 送信元アドレス
            SourceAddress = srcAddress;
        }

        #region public method
        /// <summary>
        /// メッセージクラスの現在のデータからヘッダ部のバイナリデータを作成する。
        /// </summary>
        public virtual void UpdateBinaryData()
        {
            // Generate BinaryData

            BinaryData[0] = PREAMBLE;
            // Payload length is little-endian: a length of 168 (0x00A8) is stored as 0xA8 at index
            // 1 and 0x00 at index 2.
            BinaryData[1] = (byte)((PayloadLength >> 0) & 0xFF);
            BinaryData[2] = (byte)((PayloadLength >> 8) & 0xFF);

            // The message type takes two bytes, low byte first, so every MsgTypeEnum value must
            // fit in 16 bits. For example, 61002 is 0xEE4A and is stored as 0x4A, 0xEE.
            ushort MsgType = (ushort)MessageType;
            BinaryData[3] = (byte)((MsgType >> 0) & 0xFF);
            BinaryData[4] = (byte)((MsgType >> 8) & 0xFF);

            // Function and both addresses are cast to single bytes, so only their low 8 bits reach
            // the frame.
            BinaryData[5] = (byte)MessageFunction;
            BinaryData[6] = (byte)DestinationAddress;
            BinaryData[7] = (byte)SourceAddress;

            // Each call re-stamps bytes 8–11 with the current timer count, little-endian. Because
            // the CRC covers these bytes, UpdateCrc24 has to run after the last UpdateBinaryData
            // call.
            uint tCount = (uint)TimerCountUtility.TimerCount;// timer count
            BinaryData[8] = (byte)(0xFF & tCount);
            BinaryData[9] = (byte)((0xFF00 & tCount) >> 8);
            BinaryData[10] = (byte)((0xFF0000 & tCount) >> 16);
            BinaryData[11] = (byte)((0xFF000000 & tCount) >> 24);
        }

        /// <summary>
        /// バイナリデータからCRCを算出して末尾に設定する
        /// </summary>
        public void UpdateCrc24()
        {
            // The CRC covers the header plus PayloadLength payload bytes. PayloadLength must
            // therefore match the buffer built by the constructor, or the CRC lands in the wrong
            // place.
            uint CRC24 = Aid.Rtcm.CRC24.CalcFrom(BinaryData, HEADER_SIZE + PayloadLength);

            //Set CRC     
            int crcOffset = HEADER_SIZE + PayloadLength;
            // The 24-bit CRC is written big-endian, high byte first, into the last three bytes.
            // With a payload of 0, these are indexes 12, 13 and 14.
            BinaryData[crcOffset] = (byte)((CRC24 >> 16) & 0xFF);
            BinaryData[crcOffset + 1] = (byte)((CRC24 >> 8) & 0xFF);
            BinaryData[crcOffset + 2] = (byte)(CRC24 & 0xFF);
        }

        /// <summary>
        /// メッセージデータから各クラスメンバ属性値を更新する。
        /// </summary>
        public virtual void UpdateFromBinaryData()
        {
            // 受信メッセージ配信時のタイムスタンプを記憶する。
            TimeStamp = TimerCountUtility.TimerCount;

            // If BinaryData is null or shorter than the header, the exception is swallowed. Fields
            // decoded before the failure keep their new values and the rest keep their old ones.
            try
            {
                // Set payload length.
                PayloadLength = (ushort)(BinaryData[1] + (ushort)(BinaryData[2] << 8));

                // Set message type.
                MessageType = (MsgTypeEnum)(BinaryData[3] +
                    (ushort)(BinaryData[4] << 8));

                // Set message function. 
                MessageFunction = (MsgFuncEnum)BinaryData[5];

                // Set message desination address.
                DestinationAddress = (AddressEnum)BinaryData[6];

                // Set message source address.
                SourceAddress = (AddressEnum)BinaryData[7];

                // Set message device timestamp
                DeviceTimeStamp =
                    (((uint)((uint)BinaryData[8])) +
                    ((uint)(((uint)BinaryData[9]) << 8)) +
                    ((uint)(((uint)BinaryData[10]) << 16)) +
                    ((uint)(((uint)BinaryData[11]) << 24)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// 別のクラスメンバの値で自分自身のクラスメンバの値を上書きする。
        /// </summary>
        /// <param name="msg"></param>
        public virtual void OverWriteWith(AgriBusMessage msg)
        {
            // CreateFrom sets RawDataLength to the received length, so a message it returned
            // passes this check when its header payload length plus 15 equals that length. For
            // example, payload 8 needs RawDataLength 23.
            if (msg.PayloadLength + MIN_BINARY_DATASIZE != msg.RawDataLength)
            {
                // 論理的には起こってはいけないので特に現地での引っ掛けはしない。
                throw new ArgumentException();
            }

            // A new array is allocated and the bytes are copied into it. This instance therefore
            // keeps its own buffer even after the source, such as the shared Singleton, is reused
            // for the next received frame.
            BinaryData = new byte[msg.RawDataLength];
            for (int i = 0; i < msg.RawDataLength; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }

            // Header fields are then re-decoded from the copied bytes. Virtual dispatch also lets
            // a subclass decode its payload here.
            UpdateFromBinaryData();
        }

        /// <summary>
        /// メッセージ(バイナリデータ)から値が設定されたメッセージクラスのインスタンスを返す。
        /// </summary>
        /// <param name="binaryData">アセンブルするメッセージの生データ</param>
        /// <param name="rawDataLength">アセンブルするメッセージの生データの長さ</param>
        /// <returns>アセンブルされたメッセージ</returns>
        public static AgriBusMessage CreateFrom(byte[] binaryData, int rawDataLength)
        {
            // Stays null, and is returned as null, whenever any length or CRC check fails.
            AgriBusMessage msg = null;

            // Frames longer than 12 + 65536 + 3 = 65551 bytes are rejected with an exception
            // rather than a null result.
            if (MAX_BINARY_DATASIZE < rawDataLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Anything shorter than header plus CRC (15 bytes) cannot be a frame, so null is
            // returned.
            if (rawDataLength < MIN_BINARY_DATASIZE)
            {
                return null;
            }

            // The header payload length and the actual length must agree. For example, a header
            // saying 8 needs rawDataLength 23, and the big-endian CRC in the last three bytes must
            // equal the CRC computed over the first 20 bytes. Any exception while decoding leaves
            // msg null.
            try
            {
                // Get payload length.( BinaryData[1],BinaryData[2] )
                ushort PayloadLength = (ushort)(binaryData[1] + (ushort)(binaryData[2] << 8));

                // Get message type. ( BinaryData[3],BinaryData[4] )
                MsgTypeEnum MessageType = (MsgTypeEnum)(binaryData[3] + (ushort)(binaryData[4] << 8));

                // Get message function. ( BinaryData[5] )
                MsgFuncEnum MessageFunction = (MsgFuncEnum)binaryData[5];

                // Get message desination address. ( BinaryData[6] )
                byte DestinationAddress = binaryData[6];

                // Get message source address. ( BinaryData[7] )
                byte SourceAddress = binaryData[7];

                // Get message device timestamp. ( BinaryData[8], [9], [10], [11])
                uint DeviceTimeStamp = (uint)(((uint)binaryData[8]) + ((uint)(binaryData[9] << 8)) + ((uint)(((uint)binaryData[10]) << 16)) + ((uint)(((uint)binaryData[11]) << 24)));

                // CRC value.( 末尾3バイト )
                uint CheckSum = (uint)((uint)(binaryData[rawDataLength - 3] << 16) + (ushort)(binaryData[rawDataLength - 2] << 8) + binaryData[rawDataLength - 1]);

                // Make CRC value by our own.
                uint CheckSum2 = CRC24.CalcFrom(binaryData, HEADER_SIZE + PayloadLength);

                // Is binary data length correct and CRC value correct ?
                if (HEADER_SIZE + PayloadLength + CRC_SIZE == rawDataLength && CheckSum == CheckSum2)
                {

                    try
                    {
                        // Every successful call returns the same static instance and overwrites
                        // its fields. A caller that needs to keep a result must copy it, for
                        // example with OverWriteWith, before the next frame is parsed.
                        msg = AgriBusMessage.Singleton;
                        msg.TimeStamp    = TimerCountUtility.TimerCount;

                        // The caller's array is stored by reference, not copied. Later changes to
                        // that array are visible through the returned message.
                        msg.BinaryData   = binaryData;
                        msg.RawDataLength= (ushort)rawDataLength;

                        // Set payload length.
                        msg.PayloadLength = PayloadLength;

                        // Set message type.
                        msg.MessageType = MessageType;

                        // Set message function.
                        msg.MessageFunction = MessageFunction;

                        // Set message desination address.
                        msg.DestinationAddress = (AddressEnum)DestinationAddress;

                        // Set message source address.
                        msg.SourceAddress = (AddressEnum)SourceAddress;

                        // Set message time stamp.
                        msg.DeviceTimeStamp = DeviceTimeStamp;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // Returns the shared Singleton for a valid frame, or null for a short, inconsistent or
            // CRC-failing one.
            return msg;
        }

        /// <summary>
        /// 受信時からタイムアウト時間が経過したかを判定する。
        /// </summary>
        /// <param name="timeoutTimeMs">タイムアウト時間</param>
        /// <returns>true = タイムアウト</returns>
        public bool CheckTimeout(uint timeoutTimeMs)
        {
            // Returns true once the elapsed timer count since TimeStamp reaches timeoutTimeMs. For
            // example, with TimeStamp 1000, a current count of 2500 and a timeout of 2000, the
            // elapsed 1500 is less than 2000, so the result is false.
            if (timeoutTimeMs > TimerCountUtility.TimerCount - TimeStamp)
            {
                // Not timeout
                return false;
            }
            // Timeout
            return true;
        }
        #endregion

        /// <summary>
        /// Singleton
        /// </summary>
        public static AgriBusMessage Singleton { get; } = new AgriBusMessage();
    }
}

namespace Aid.AgriBusGTools
{
	/// <summary>
	/// Node addresses used as the destination and source bytes (indexes 6 and 7). Every value fits
	/// in one byte, up to 0xFF.
	/// </summary>
	public enum AddressEnum
	{
		APP				= 0,
		AgriBusDevice	= 1,
		MCU1			= 2,
		MCU2			= 3,
		CAN1			= 10,
		CAN2			= 11,
		GNSS1			= 20,
		GNSS2			= 21,
		Bluetooth		= 22,
		LoRaZigbee		= 23,
		UART			= 24,
		Cellular		= 30,
		WiFi			= 31,
		IMU				= 40,
		DigitalInput	= 50,
		DigitalOutput	= 51,
		AnalogInput		= 60,
		AnalogOutput	= 61,
		ISOBUS			= 100,
		SpeedPulse		= 110,
		Update			= 120,
		Ntrip			= 130,
		AutoSteer		= 140,
		YANMAR			= 200,
		MITSUBISHI		= 201,
		AgriBus_Web		= 250,
		NULLAddress		= 0xfe,
		Broadcast		= 0xff
	}

	/// <summary>
	/// Message function byte (index 5): request, response, command or acknowledgement kinds.
	/// </summary>
	public enum MsgFuncEnum
	{
		Request			= 0,
		Response		= 1,
		Command			= 2,
		AckNack			= 3,
		Nack			= 4
	}

	/// <summary>
	/// Message type stored as a 16-bit little-endian value at indexes 3–4. Every listed value is at
	/// most 61102, so it fits.
	/// </summary>
	public enum MsgTypeEnum
	{
		ComSetting					= 0,
		SerialData					= 101,
		NxpUpdate					= 3000,
		NxpUpdateStatus				= 3001,
		NxpUpdateData				= 3002,
		EspUpdateStartFinish		= 3100,
		EspUpdateBinaryTransfer		= 3101,

		NtripState					= 4000,
		NtripConfigs				= 4001,

		WiFiState					= 6000,
		WiFiConfigs					= 6001,
		WiFiSearch					= 6002,

		DeviceFwVersion				= 61000,
		DeviceAppMode				= 61001,
		DeviceRtkMode				= 61002,
		DeviceSurveyIn				= 61003,
		DeviceSerialNumber			= 61100,
		DeviceImei					= 61101,
		DeviceImsi					= 61102
	}
}
