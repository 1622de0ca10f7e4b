/*
 * Builds and parses binary frames made of a 12-byte header, a payload and a 3-byte CRC24. The
 * header holds a preamble, the payload length, the message type, the function, the destination and
 * source addresses and a 32-bit timer count. Multi-byte header fields are little-endian, while the
 * CRC is big-endian. To send, a subclass first calls the base UpdateBinaryData for the header,
 * then writes its payload, then calls UpdateCrc24. To receive, CreateFrom checks the length and
 * CRC of a raw buffer and loads it into the shared Singleton instance. A concrete message then
 * copies the frame out of that instance with OverWriteWith.
 */
using Aid.Rtcm;
using Aid.Utility;
using System;


namespace Aid.AgriBusGPlus
{
    #region Clasess

    /// <summary>
    /// Acknowledgement frame with a 2-byte payload: a result code in byte 12 and a zero pad in byte
    /// 13. Its message type is always FWUpdate.
    /// </summary>
    public class AckMessage : AgriBusGPlusMessage
    {
        #region Enum

        /// <summary>
        /// Result codes carried in the first payload byte of an AckMessage.
        /// </summary>
        public enum ResultEnum
        {
            NoError = 0x00,         // 通常終了
            CrcError = 0x01,         // 不正なCRC(データ破損の可能性あり)
            MessageIDError = 0x02,         // 不正なメッセージID
            MessageTypeError = 0x03,         // 不正なメッセージタイプ
            AddressError = 0x04,         // ストアにデータが登録されていない
            CanError = 0x05,         // CAN通信に失敗
            StatusError = 0x06,         // 不正な状態(送信許可前など)
            DataError = 0x07,         // 不正なデータ
            ProcessingError = 0x08,         // 内部処理にエラー
            NotAvailableError = 0x09,         //　対応していない機器への要求
            InactivatedError = 0x0A,         //　処理実行状態でない
        }
        #endregion


        #region Const

        public const int AckMessagePayloadLength = 2;
        /// <summary>
        /// 12 header bytes + 2 payload bytes + 3 CRC bytes = 17 bytes in total.
        /// </summary>
        public const int BinarySize = AgriBusGPlusMessage.MessageHeaderSize + AckMessagePayloadLength + AgriBusGPlusMessage.CrcSize;
        #endregion

        #region Property, Indexer
        public ResultEnum Result { get; set; }
        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// By default the ack goes as a Command from Navi to FirmwareUpdate.
        /// </summary>
        public AckMessage() : this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.Navi) { }
        public AckMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(BinarySize, MessageTypeEnum.FWUpdate, messageFunction, dstAddress, srcAddress)
        {
            // The header and UpdateCrc24 both read PayloadLength, so it must match the payload
            // size written below.
            this.PayloadLength = AckMessagePayloadLength;
        }
        #endregion

        #region Method

        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();
            // Byte 12 is the first byte after the 12-byte header.
            this.BinaryData[12] = (byte)this.Result;
            this.BinaryData[13] = 0x00;
            // The CRC must be computed last, after the payload bytes are in place.
            this.UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                this.Result = (ResultEnum)this.BinaryData[12];
            }
            catch
            {
                // ドントケア
            }
        }

        public override void OverWriteWith(AgriBusGPlusMessage msg)
        {
            // Only the payload length is checked before the first BinarySize (17) bytes are copied
            // from msg, and the header and result are then decoded again from the copy.
            if (msg.PayloadLength != AckMessagePayloadLength) { throw new ArgumentException(); }
            for (var i = 0; i < BinarySize; i++)
            {
                this.BinaryData[i] = msg.BinaryData[i];
            }
            this.UpdateFromBinaryData();
        }
        #endregion
    }

    /// <summary>
    /// Base frame. It is also used as the shared holder that CreateFrom fills from received
    /// buffers.
    /// </summary>
    public class AgriBusGPlusMessage : IBinaryMessage
    {
        #region Const

        public const byte Preamble = 0xAD;
        public const int MessageHeaderSize = 12;
        public const int CrcSize = 3;
        public const int MaxMessageSize = 65536;


        /// <summary>
        /// The shortest frame has an empty payload: 12 + 3 = 15 bytes, and the longest is 15 +
        /// 65536 bytes. The sized constructor rejects buffers outside this range.
        /// </summary>
        public const int MinBinaryDataSize = MessageHeaderSize + CrcSize;
        public const int MaxBinaryDataSize = MessageHeaderSize + CrcSize + MaxMessageSize;
        /// <summary>
        /// Set by UpdateFromBinaryData and by CreateFrom, and read by CheckTimeout.
        /// </summary>
        public ulong TimeStamp { get; set; }        // 受信・送信時点の TimerCountUtility
        /// <summary>
        /// Decoded from header bytes 8 to 11, low byte first.
        /// </summary>
        public uint DeviceTimeStamp { get; protected set; }     // 受信・送信時点のデバイスのミリ秒
        #endregion

        #region Property, Indexer
        /// <summary>
        /// In the shown code, only CreateFrom assigns this, from the length of the received buffer.
        /// </summary>
        public virtual ushort RawDataLength { get; protected set; }        // メッセージサイズ。プロパティにしてはいけないかもしれないが、送信される値に存在するので、プロパティで実装する。
        public virtual ushort PayloadLength { get; protected set; }

        public MessageTypeEnum MessageType { get; protected set; }

        public MessageFunctionEnum MessageFunction { get; set; }

        public AddressEnum DestinationAddress { get; set; }
        public AddressEnum SourceAddress { get; set; }

        /// <summary>
        /// For the Singleton instance this is the caller's buffer array itself, as assigned in
        /// CreateFrom, so its length may exceed the frame.
        /// </summary>
        public byte[] BinaryData { get; protected set; }

        public object SyncRoot { get; } = new object();
        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// Leaves BinaryData null until CreateFrom assigns a buffer.
        /// </summary>
        protected AgriBusGPlusMessage() { } // →　Singleton
        protected AgriBusGPlusMessage(int binaryDataSize)
        {
            if (binaryDataSize < MinBinaryDataSize || MaxBinaryDataSize < binaryDataSize)
            {
                throw new ArgumentOutOfRangeException();
            }

            this.BinaryData = new byte[binaryDataSize];
        }
        protected AgriBusGPlusMessage(int binaryDataSize, MessageTypeEnum messageType, MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : this(binaryDataSize)
        {
            this.MessageType = messageType;
            this.MessageFunction = messageFunction;
            this.DestinationAddress = dstAddress;
            this.SourceAddress = srcAddress;
        }
        #endregion

        #region Method

        /// <summary>
        /// Writes only header bytes 0 to 11 and leaves the payload and CRC to the subclass.
        /// </summary>
        public virtual void UpdateBinaryData()
        {
            // The count is read once so that all four timestamp bytes come from the same reading,
            // and only its low 32 bits are sent.
            var ct = Utility.TimerCountUtility.TimerCount;

            var mt = (ushort)this.MessageType;

            this.BinaryData[0] = AgriBusGPlusMessage.Preamble;
            this.BinaryData[1] = (byte)(this.PayloadLength & 0xFF); // PayloadLength
            this.BinaryData[2] = (byte)((this.PayloadLength >> 8) & 0xFF);
            this.BinaryData[3] = (byte)(mt & 0xff);
            this.BinaryData[4] = (byte)((mt >> 8) & 0xff);
            this.BinaryData[5] = (byte)this.MessageFunction;
            this.BinaryData[6] = (byte)this.DestinationAddress;
            this.BinaryData[7] = (byte)this.SourceAddress;
            this.BinaryData[8] = (byte)(ct & 0xff);
            this.BinaryData[9] = (byte)((ct >> 8) & 0xff);
            this.BinaryData[10] = (byte)((ct >> 16) & 0xff);
            this.BinaryData[11] = (byte)((ct >> 24) & 0xff);
        }

        /// <summary>
        /// The CRC covers the header plus the payload and is stored high byte first right after
        /// them. For PayloadLength 2, the CRC is taken over bytes 0 to 13 and written to bytes 14,
        /// 15 and 16.
        /// </summary>
        public void UpdateCrc24()
        {
            var crc = Rtcm.Crc24.CalcFrom(this.BinaryData, (AgriBusGPlusMessage.MessageHeaderSize + this.PayloadLength));
            var ms = AgriBusGPlusMessage.MessageHeaderSize + this.PayloadLength + AgriBusGPlusMessage.CrcSize;

            this.BinaryData[ms - 3] = (byte)((crc >> 16) & 0xFF);
            this.BinaryData[ms - 2] = (byte)((crc >> 8) & 0xFF);
            this.BinaryData[ms - 1] = (byte)(crc & 0xFF);
        }

        /// <summary>
        /// The reverse of UpdateBinaryData. It stamps the local receive time and rebuilds the
        /// header fields from bytes 1 to 11.
        /// </summary>
        public virtual void UpdateFromBinaryData()
        {
            this.TimeStamp = Utility.TimerCountUtility.TimerCount;

            this.PayloadLength = (ushort)(this.BinaryData[1] | (this.BinaryData[2] << 8));
            this.DeviceTimeStamp = (uint)(this.BinaryData[8] | this.BinaryData[9] << 8 | this.BinaryData[10] << 16 | this.BinaryData[11] << 24);

            try
            {
                this.MessageType = (MessageTypeEnum)(this.BinaryData[3] | this.BinaryData[4] << 8);
                this.MessageFunction = (MessageFunctionEnum)this.BinaryData[5];
                this.DestinationAddress = (AddressEnum)this.BinaryData[6];
                this.SourceAddress = (AddressEnum)this.BinaryData[7];

            }
            catch
            {
            }
        }

        /// <summary>
        /// メッセージの上書き
        /// （具象クラスに実装する。メッセージ通信は Decoder から Dispatcher まで参照渡しで実行されるため、ここで参照が手に入る本メソッドで 上書き する。
        /// </summary>
        /// <param name="msg"></param>
        virtual public void OverWriteWith(AgriBusGPlusMessage msg)
        {
            // 名前をClone等にしない理由は、Clone > more の状態を C# の記法、すなわち、stackに値を返すのは Clone　であり、参照に値を上書きするのが OverWriteWith　で存在区別したいだけ。
        }

        /// <summary>
        /// Returns true once the time since TimeStamp is at least timeoutTimeMs. For example, with
        /// a timeout of 500 and 600 elapsed it returns true, and with 400 elapsed it returns false.
        /// </summary>
        public bool CheckTimeout(uint timeoutTimeMs) // 引数のタイムアウト値と比較して、自身がタイムアウトしているかどうかを bool で返す
        {
            if (timeoutTimeMs > Utility.TimerCountUtility.TimerCount - this.TimeStamp)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Static Method

        /// <summary>
        /// Returns null when the buffer is shorter than 15 bytes, when the declared length does not
        /// match, when the CRC does not match, or when reading the buffer throws. It throws only
        /// when rawDataLength is above MaxBinaryDataSize.
        /// </summary>
        public static AgriBusGPlusMessage CreateFrom(byte[] binaryData, int rawDataLength)
        {
            AgriBusGPlusMessage AgriBusGPlusDataConvert = null;

            if (MaxBinaryDataSize < rawDataLength) { throw new ArgumentOutOfRangeException(); }

            if (rawDataLength < MinBinaryDataSize)
            {
                return AgriBusGPlusDataConvert;
            }

            try
            {
                ushort pl = (ushort)(binaryData[1] | (binaryData[2] << 8));
                MessageTypeEnum cmd = (MessageTypeEnum)(binaryData[3] | (binaryData[4] << 8));
                MessageFunctionEnum cls = (MessageFunctionEnum)binaryData[5];
                byte dst = binaryData[6];
                byte src = binaryData[7];
                uint dts = (UInt32)(binaryData[8] | binaryData[9] << 8 | binaryData[10] << 16 | binaryData[11] << 24);
                // The received CRC is taken from the last three bytes of the raw length, high byte
                // first.
                uint rcrc = (UInt32)((binaryData[rawDataLength - 3] << 16) | (binaryData[rawDataLength - 2] << 8) | binaryData[rawDataLength - 1]);

                var fcrc = Rtcm.Crc24.CalcFrom(binaryData, (MessageHeaderSize + pl));
                var ms = MessageHeaderSize + pl + CrcSize;

                // The frame is accepted only if 12 + payload length + 3 equals rawDataLength and
                // the computed CRC equals the received one. For example, rawDataLength 17 with a
                // payload length of 2 passes the length test.
                if ((ms == rawDataLength) && (rcrc == fcrc))
                {
                    try
                    {
                        // Every successful call overwrites this one shared instance and returns
                        // it, so the caller must copy out what it needs, for example with
                        // OverWriteWith, before the next call.
                        Singleton.TimeStamp = Aid.Utility.TimerCountUtility.TimerCount;
                        Singleton.BinaryData = binaryData;
                        Singleton.RawDataLength = (ushort)rawDataLength;
                        Singleton.PayloadLength = pl;
                        Singleton.MessageType = cmd;
                        Singleton.MessageFunction = cls;
                        Singleton.DestinationAddress = (AddressEnum)dst;
                        Singleton.SourceAddress = (AddressEnum)src;
                        Singleton.DeviceTimeStamp = dts;
                        AgriBusGPlusDataConvert = Singleton;
                    }
                    catch (Exception) { }
                }
            }
            catch
            {
            }

            return AgriBusGPlusDataConvert;
        }
        /// <summary>
        /// A single shared instance created with the parameterless constructor.
        /// </summary>
        public static AgriBusGPlusMessage Singleton { get; } = new AgriBusGPlusMessage();   // 各メッセージクラスの Singleton インスタンス。
        #endregion
    }

    /// <summary>
    /// Command frame with a 16-byte payload that sets the front and rear hitch positions and the
    /// PTO speed, engagement, mode and eco mode. It is sent from Navi to AutoDrive.
    /// </summary>
    public class AutoDriveHitchAndPtoCommandMessage : AgriBusGPlusMessage
    {
        #region Const
        
        public const int AutoDriveHitchAndPtoCommandMessagePayloadLength = 16;
        public const int BinarySize = MessageHeaderSize + AutoDriveHitchAndPtoCommandMessagePayloadLength + CrcSize;
        #endregion

        #region Property, Indexer

        public bool FrontHitchAvailable { get; set; }
        /// <summary>
        /// [％]
        /// </summary>
        public float FrontHitchPosition { get; set; }
        public bool RearHitchAvailable { get; set; }
        /// <summary>
        /// [％]
        /// </summary>
        public float RearHitchPosition { get; set; }

        /// <summary>
        /// [rpm]
        /// </summary>
        public float FrontPtoSpeed { get; set; }
        /// <summary>
        /// DontCare is the default for each PTO enum field, so fields left unset go out with that
        /// value.
        /// </summary>
        public AutoDrivePtoEngagementCommandEnum FrontPtoEngagement { get; set; } = AutoDrivePtoEngagementCommandEnum.DontCare;
        public AutoDrivePtoModeCommandEnum FrontPtoMode { get; set; } = AutoDrivePtoModeCommandEnum.DontCare;
        public AutoDrivePtoEcoModeCommandEnum FrontPtoEcoMode { get; set; } = AutoDrivePtoEcoModeCommandEnum.DontCare;

        /// <summary>
        /// [rpm]
        /// </summary>
        public float RearPtoSpeed { get; set; }
        public AutoDrivePtoEngagementCommandEnum RearPtoEngagement { get; set; } = AutoDrivePtoEngagementCommandEnum.DontCare;
        public AutoDrivePtoModeCommandEnum RearPtoMode { get; set; } = AutoDrivePtoModeCommandEnum.DontCare;
        public AutoDrivePtoEcoModeCommandEnum RearPtoEcoMode { get; set; } = AutoDrivePtoEcoModeCommandEnum.DontCare;
        #endregion

        #region Constructor, Destructor
        public AutoDriveHitchAndPtoCommandMessage() : base(BinarySize, MessageTypeEnum.AutoDriveHitchAndPtoCommand, MessageFunctionEnum.Command, AddressEnum.AutoDrive, AddressEnum.Navi)
        {
            this.PayloadLength = AutoDriveHitchAndPtoCommandMessagePayloadLength;
        }
        #endregion

        #region Method
        /// <summary>
        /// Payload layout: byte 0 is the front hitch, byte 1 the rear hitch, bytes 2 and 3 are
        /// 0xFF, bytes 4 to 9 are the front PTO, and bytes 10 to 15 are the rear PTO. Each PTO
        /// block holds a 2-byte speed, then engagement, mode, eco mode and a 0xFF pad.
        /// </summary>
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            byte frontHitchPositionData;
            if (this.FrontHitchAvailable)
            {
                // The percentage is clamped to 0 to 100 and scaled by 2.5, then truncated. For
                // example, 40% gives 100 and 100% gives 250.
                frontHitchPositionData = (byte)(Calc.TrimValue(this.FrontHitchPosition, 0, 100) * 2.5);
            }
            else
            {
                // 0xFF marks the hitch as not commanded.
                frontHitchPositionData = (byte)0xFF;
            }

            this.BinaryData[MessageHeaderSize + 0] = frontHitchPositionData;

            byte rearHitchPositionData;
            if (this.RearHitchAvailable)
            {
                rearHitchPositionData = (byte)(Calc.TrimValue(this.RearHitchPosition, 0, 100) * 2.5);
            }
            else
            {
                rearHitchPositionData = 0xFF;
            }
            this.BinaryData[MessageHeaderSize + 1] = rearHitchPositionData;

            this.BinaryData[MessageHeaderSize + 2] = 0xFF;
            this.BinaryData[MessageHeaderSize + 3] = 0xFF;

            // The speed magnitude times 8 is cast to UInt16 and then limited to 0xFAFF.
            // BitConverter byte order follows the host. For example, 1000 rpm gives 8000 (0x1F40),
            // which is written as 0x40, 0x1F on a little-endian host.
            Array.Copy(BitConverter.GetBytes(Utility.Calc.TrimValue((UInt16)(Math.Abs(this.FrontPtoSpeed) * 8), (UInt16)0, (UInt16)0xFAFF)), 0, this.BinaryData, MessageHeaderSize + 4, 2);

            this.BinaryData[MessageHeaderSize + 6] = (byte)this.FrontPtoEngagement;
            this.BinaryData[MessageHeaderSize + 7] = (byte)this.FrontPtoMode;
            this.BinaryData[MessageHeaderSize + 8] = (byte)this.FrontPtoEcoMode;
            this.BinaryData[MessageHeaderSize + 9] = 0xFF;

            // The rear speed uses the same scaling as the front, at payload offset 10.
            Array.Copy(BitConverter.GetBytes(Utility.Calc.TrimValue((UInt16)(Math.Abs(this.RearPtoSpeed) * 8), (UInt16)0, (UInt16)0xFAFF)), 0, this.BinaryData, MessageHeaderSize + 10, 2);
            this.BinaryData[MessageHeaderSize + 12] = (byte)this.RearPtoEngagement;
            this.BinaryData[MessageHeaderSize + 13] = (byte)this.RearPtoMode;
            this.BinaryData[MessageHeaderSize + 14] = (byte)this.RearPtoEcoMode;
            this.BinaryData[MessageHeaderSize + 15] = 0xFF;

            // Runs after all 16 payload bytes are written, so the CRC covers the final payload.
            this.UpdateCrc24();
        }

        #endregion
    }
    #endregion
}
