using Aid.Rtcm;
using Aid.Utility;
using System;


namespace Aid.AgriBusGPlus
{
    #region Clasess

    public class ImuDimensionConverter
    {

        #region Constant, Static, ReadOnly, Property as member

        /// <summary>
        /// The first index is the mounting face and the second is the device face, both cast from
        /// their enums. The enums must keep values 0-5 and 0-3, or UpdateDimensionConversionMatrix
        /// indexes past the array. Every matrix is a signed permutation, so converting a vector
        /// only swaps axes or flips their signs.
        /// </summary>
        static private Geometry.Matrix3[][] DimensionConversionMatrices = new Geometry.Matrix3[][]{
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(1, 0, 0,   0, 1, 0,   0, 0, 1),		// 1-1
                new Geometry.Matrix3(0, 1, 0,  -1, 0, 0,   0, 0, 1),		// 1-2
                new Geometry.Matrix3(-1, 0, 0,   0, -1, 0,   0, 0, 1),	// 1-3
                new Geometry.Matrix3(0, -1, 0,   1, 0, 0,   0, 0, 1)		// 1-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(-1, 0, 0,   0, 1, 0,   0, 0, -1),	// 2-1
                new Geometry.Matrix3(0, -1, 0,  -1, 0, 0,   0, 0, -1),	// 2-2
                new Geometry.Matrix3(1, 0, 0,   0, -1, 0,   0, 0, -1),	// 2-3
                new Geometry.Matrix3(0, 1, 0,   1, 0, 0,   0, 0, -1)		// 2-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(-1, 0, 0,   0, 0, 1,   0, 1, 0),		// 3-1
                new Geometry.Matrix3(0, -1, 0,   0, 0, 1,  -1, 0, 0),	// 3-2
                new Geometry.Matrix3(1, 0, 0,   0, 0, 1,   0, -1, 0),		// 3-3
                new Geometry.Matrix3(0, 1, 0,   0, 0, 1,   1, 0, 0)		// 3-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(1, 0, 0,   0, 0, -1,   0, 1, 0),		// 4-1
                new Geometry.Matrix3(0, 1, 0,   0, 0, -1,  -1, 0, 0),	// 4-2
                new Geometry.Matrix3(-1, 0, 0,   0, 0, -1,   0, -1, 0),	// 4-3
                new Geometry.Matrix3(0, -1, 0,   0, 0, -1,   1, 0, 0)		// 4-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(0, 0, 1,   1, 0, 0,   0, 1, 0),		// 5-1
                new Geometry.Matrix3(0, 0, 1,   0, 1, 0,  -1, 0, 0),		// 5-2
                new Geometry.Matrix3(0, 0, 1,  -1, 0, 0,   0, -1, 0),	// 5-3
                new Geometry.Matrix3(0, 0, 1,   0, -1, 0,   1, 0, 0)		// 5-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(0, 0, -1,  -1, 0, 0,   0, 1, 0),	// 6-1
                new Geometry.Matrix3(0, 0, -1,   0, -1, 0,  -1, 0, 0),	// 6-2
                new Geometry.Matrix3(0, 0, -1,   1, 0, 0,   0, -1, 0),	// 6-3
                new Geometry.Matrix3(0, 0, -1,   0, 1, 0,   1, 0, 0)		// 6-4
            }
        };
               
        public Aid.AgriBusNavi.ImuMountingFaceEnum MountingFace
        {
            get { return this._MountingFace; }
            set
            {
                // The matrix is rebuilt only when the face actually changes, so setting the same
                // face again costs nothing.
                if (value != this._MountingFace)
                {
                    this._MountingFace = value;
                    this.UpdateDimensionConversionMatrix();
                }
            }
        }
        private Aid.AgriBusNavi.ImuMountingFaceEnum _MountingFace;

        public Aid.AgriBusNavi.ImuDeviceFaceEnum DeviceFace
        {
            get { return this._DeviceFace; }
            set
            {
                if (value != this._DeviceFace)
                {
                    this._DeviceFace = value;
                    this.UpdateDimensionConversionMatrix();
                }
            }
        }
        private Aid.AgriBusNavi.ImuDeviceFaceEnum _DeviceFace;

        public Geometry.Matrix3 DimensionConversionMatrix { get; private set; } = Geometry.Matrix3.Identity;

        #endregion


        #region Constructor, Destructor

        /// <summary>
        /// With both faces at their default values of 0, this selects entry 1-1, the identity.
        /// </summary>
        public ImuDimensionConverter()
        {
            this.UpdateDimensionConversionMatrix();
        }

        #endregion

        private void UpdateDimensionConversionMatrix()
        {
            var mountingFaceIndex = (int)this.MountingFace;
            var deviceFaceIndex = (int)this.DeviceFace;

            this.DimensionConversionMatrix = DimensionConversionMatrices[mountingFaceIndex][deviceFaceIndex];
        }

        /// <summary>
        /// This treats accel as a gravity vector at rest and gives tilt in degrees. Pitch comes
        /// from Y against Z and yaw from -X against Z, with roll always 0. Example: a vehicle-frame
        /// vector (0, 0, 1) gives 0 and 0, while (0, 1, 1) gives a pitch of 45.
        /// </summary>
        public Geometry.Attitude CalcAttitude(Geometry.Vector3 accel)
        {
            var cv_acc = this.DimensionConversionMatrix * accel;

            var cov_cc_Yaw = (float)(Math.Atan2(-cv_acc.X, cv_acc.Z) * (180 / Math.PI));
            var cov_cc_Pitch = (float)(Math.Atan2(cv_acc.Y, cv_acc.Z) * (180 / Math.PI));

            return new Geometry.Attitude(cov_cc_Pitch, cov_cc_Yaw, 0);
        }

        public Geometry.Vector3 Convert(Geometry.Vector3 vector)
        {
            return this.DimensionConversionMatrix * vector;
        }

        /// <summary>
        /// An attitude is rotated like a vector, so the fields are permuted and sign-flipped by the
        /// same mounting matrix.
        /// </summary>
        public Geometry.Attitude Convert(Geometry.Attitude attitude)
        {
            var v = new Geometry.Vector3(attitude.X, attitude.Y, attitude.Z);

            var cv_acc = this.DimensionConversionMatrix * v;

            return new Geometry.Attitude(cv_acc.X, cv_acc.Y, cv_acc.Z);
        }
    }

    public class MessageDecoder
    {
        #region Const

        public const int MaxAgbMessageLength = 2048;
        public const byte GPlusPreamble = 0xAD;
        public const byte RtcmPreamble = 0xD3;
        public const byte UbloxPreamble1 = 0xB5;
        public const byte UbloxPreamble2 = 0x62;
        public const byte NmeaPreamble = 0x24;
        public const byte NmeaChecksumDivider = 0x2A;
        public const int RawDataSize = 65546;
        public const int ReceiveRingBufferSize = RawDataSize * 2;
        public const int MaxNmeaMessageLength = 300;
        public const ushort UbloxMessageHeaderLength = 6;
        public const int UbloxMessageChecksumLength = 2;  // ChecksumLength(1) * 2
        public const ushort MaxUbloxMessagePayloadLength = 2224;

        private volatile int ReceiveRingBufferWriteCursor;
        private volatile int ReceiveRingBufferReadCursor;
        #endregion

        #region Enum

        enum ReceivingStatusEnum
        {
            WaitingPreamble,
            ReceivingGPlusMessage,
            ReceivingRtcmMessage,
            ReceivingUbloxMessage,
            ReceivingNmeaMessage,
            ReceivingNmeaChecksum
        }

        public enum ResultStatusEnum
        {
            NoMessage,
            GPlusMessageReceived,
            GPlusMessageValidationError,
            GPlusMessageSizeError,
            GPlusMessageOverflowError,
            RtcmMessageReceived,
            RtcmMessageSizeError,
            RtcmMessageValidationError,
            RtcmMessageOverflowError,
            UbloxMessageReceived,
            UbloxMessagePreambleError,
            UbloxMessageClassError,
            UbloxMessagePayloadSizeError,
            UbloxMessageChecksumError,
            UbloxMessageOverflowError,
            NmeaMessageReceived,
            NmeaMessageError
        }
        #endregion

        #region Property as member

        private ReceivingStatusEnum MessageReceivingStatus { get; set; }
        private int RawDataCursor { get; set; }
        private int MessageLength { get; set; } // メッセージ長を格納するため、プロパティとして実装
        private byte UbloxMessageChecksumA { get; set; }
        private byte UbloxMessageChecksumB { get; set; }
        private byte UbloxMessageClass { get; set; }
        private byte UbloxMessageId { get; set; }
        private ushort UbloxMessagePayloadLength { get; set; }
        private byte NmeaChecksumCalced { get; set; }
        private byte NmeaChecksumInData { get; set; }
        private int NmeaChecksumIndex { get; set; }
        private byte[] ReceiveRingBuffer { get; } = new byte[ReceiveRingBufferSize];
        public byte[] RawData { get; } = new byte[RawDataSize];
        private System.Collections.Generic.Dictionary<int, RtcmMessage> RtcmMessageDictionary { get; } = new System.Collections.Generic.Dictionary<int, RtcmMessage>();
        private object ReceiveRingBufferCursorSyncObject { get; } = new object();

        #endregion

        #region Constructor, Destructor
        public MessageDecoder()
        {
            this.MessageLength = 0;
        }
        #endregion

        #region Method

        public void AppendByteArray(byte[] byteArray)
        {
            this.AppendByteArray(byteArray, 0, byteArray.Length);
        }

        /// <returns>格納できたデータサイズ</returns>
        public int AppendByteArray(byte[] bytes, int startIndex, int length)
        {
            // Only the upper bound is checked; a negative startIndex or length passes this test
            // and fails later in the copy or the cursor arithmetic.
            if (bytes.Length < startIndex + length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Free space keeps one slot unused so that equal cursors always mean empty; a full
            // buffer holds ReceiveRingBufferSize - 1 bytes. Example: read 10, write 9 gives (10 -
            // 10 + size) % size = 0, so nothing more is stored.
            var available = (this.ReceiveRingBufferReadCursor - (this.ReceiveRingBufferWriteCursor + 1) + ReceiveRingBufferSize) % ReceiveRingBufferSize;

            // Bytes that do not fit are dropped silently; the caller must compare the return value
            // with the requested length and resend the rest.
            if (available < length)
            {
                length = available;
            }

            for (var i = 0; i < length; i++)
            {
                var ringBufferIndex = (this.ReceiveRingBufferWriteCursor + i) % ReceiveRingBufferSize;
                this.ReceiveRingBuffer[ringBufferIndex] = bytes[startIndex + i];
            }

            // The write cursor is published only after all bytes are copied, so a reader comparing
            // cursors never sees a slot that has not been filled yet.
            this.ReceiveRingBufferWriteCursor = (this.ReceiveRingBufferWriteCursor + length) % ReceiveRingBufferSize;

            return length;
        }

        public ResultStatusEnum GetNextMessage(out IBinaryMessage result)
        {
            var messageResultStatus = ResultStatusEnum.NoMessage;
            result = null;

            // Bytes are consumed one at a time until a message object is produced or the buffer
            // runs dry. Error statuses do not stop the loop, so an earlier error status can be
            // overwritten by later bytes and only the last status set is returned.
            do
            {
                // 受信中にカーソルの位置が更新されるので、ローカル変数に格納する
                var ReceiveRingBufferWriteCursor = this.ReceiveRingBufferWriteCursor % ReceiveRingBufferSize;

                #region カーソルの現在位置に情報がなければ break
                // An empty buffer ends the call with whatever status the last byte produced; a
                // partly received message keeps its state and continues on the next call.
                if (this.ReceiveRingBufferReadCursor == ReceiveRingBufferWriteCursor)
                {
                    break;
                }
                #endregion

                #region 受信したデータを eat していく
                var eat = this.ReceiveRingBuffer[this.ReceiveRingBufferReadCursor];
                this.ReceiveRingBufferReadCursor = (this.ReceiveRingBufferReadCursor + 1) % ReceiveRingBufferSize;

                sbyte hex;

                switch (this.MessageReceivingStatus)
                {
                    #region プリアンブル検索
                    case ReceivingStatusEnum.WaitingPreamble:
                        // The first byte is stored even when it is not a preamble; RawDataCursor
                        // is reset here so every message is assembled from index 0 of RawData.
                        this.RawData[0] = eat;                          // メッセージバッファの先頭に プリアンブル を入れる
                        this.RawDataCursor = 1;
                        switch (eat)
                        {
                            case GPlusPreamble:     // AGB メッセージ検出開始。変数の初期化。
                                this.MessageReceivingStatus = ReceivingStatusEnum.ReceivingGPlusMessage;
                                break;
                            case RtcmPreamble:      // RTCM メッセージ検出開始。変数の初期化。
                                this.MessageReceivingStatus = ReceivingStatusEnum.ReceivingRtcmMessage;
                                break;
                            case UbloxPreamble1:
                                this.MessageReceivingStatus = ReceivingStatusEnum.ReceivingUbloxMessage;
                                break;
                            case NmeaPreamble:
                                this.MessageReceivingStatus = ReceivingStatusEnum.ReceivingNmeaMessage;
                                this.NmeaChecksumCalced = (byte)0x00;
                                break;
                            default:
                                this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;      // プリアンブル未検出
                                break;
                        }
                        break;
                    #endregion

                    #region GPlus メッセージ受信
                    case ReceivingStatusEnum.ReceivingGPlusMessage:
                        switch (this.RawDataCursor)
                        {
                            case 1: // PayloadLength1
                                this.RawData[this.RawDataCursor++] = eat;
                                break;
                            case 2: // PayloadLength2
                                this.RawData[this.RawDataCursor++] = eat;
                                // The GPlus length field is little-endian and counts payload bytes
                                // only; header and CRC are added further down.
                                this.MessageLength = this.RawData[1] | (this.RawData[2] << 8);

                                // メッセージ構造 Length 値から想定しうるメッセージサイズが、最大メッセージサイズを超える → メッセージ掛ける前に検出
                                if (MaxAgbMessageLength < this.MessageLength)
                                {
                                    messageResultStatus = ResultStatusEnum.GPlusMessageSizeError;
                                    this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                }
                                break;

                            default:
                                this.RawData[this.RawDataCursor++] = eat;
                                {
                                    // Example: a payload length of 2 gives 12 + 2 + 3 = 17 bytes,
                                    // the size of an ACK frame.
                                    var messageSize = AgriBusGPlusMessage.MessageHeaderSize + this.MessageLength + AgriBusGPlusMessage.CrcSize;
                                    if (messageSize == this.RawDataCursor)  // 成功  推定されたメッセージ長と一致
                                    {
                                        // CreateFrom returns the shared Singleton, whose
                                        // BinaryData points at RawData. Decoding the next message
                                        // overwrites its contents, so callers must copy what they
                                        // need first, for example through OverWriteWith.
                                        result = AgriBusGPlusMessage.CreateFrom(this.RawData, this.RawDataCursor);

                                        if (result != null)
                                        {
                                            messageResultStatus = ResultStatusEnum.GPlusMessageReceived;
                                        }
                                        else
                                        {
                                            messageResultStatus = ResultStatusEnum.GPlusMessageValidationError;
                                        }
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                    }
                                    else if (messageSize < this.RawDataCursor)
                                    {
                                        // 受信バッファに記録できるサイズを超えた → メッセージ長推定に失敗した可能性
                                        messageResultStatus = ResultStatusEnum.GPlusMessageOverflowError;
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                    }
                                }
                                break;
                        }
                        break;
                    #endregion

                    #region Rtcm メッセージ受信
                    case ReceivingStatusEnum.ReceivingRtcmMessage:
                        switch (this.RawDataCursor)
                        {
                            case 1: // MessageLength1
                                this.RawData[this.RawDataCursor++] = eat;
                                break;
                            case 2: // MessageLength2
                                this.RawData[this.RawDataCursor++] = eat;
                                // The RTCM length is big-endian, and only its low 10 bits count,
                                // so 6 reserved bits are masked off. Example: 0x00 0x13 gives 19,
                                // and the frame is 3 + 19 + 3 = 25 bytes.
                                var len12 = (uint)this.RawData[1] << 8 | this.RawData[2];
                                this.MessageLength = (int)len12 & 0x3ff;
                                break;
                            default:
                                this.RawData[this.RawDataCursor++] = eat;
                                {
                                    // The three-byte header holds the preamble plus two length
                                    // bytes, and the three-byte tail holds the CRC-24.
                                    var rawDataLength = 3 + this.MessageLength + 3; // ヘッダ + メッセージ + CRC
                                    if (rawDataLength == this.RawDataCursor) // 成功
                                    {
                                        // The dictionary is passed in on every call, so state kept
                                        // in it by RtcmMessage persists across frames for the life
                                        // of this decoder.
                                        result = RtcmMessage.CreateFrom(this.RawData, 0, this.RawDataCursor, this.RtcmMessageDictionary);

                                        if (result != null)
                                        {
                                            messageResultStatus = ResultStatusEnum.RtcmMessageReceived;
                                        }
                                        else
                                        {
                                            messageResultStatus = ResultStatusEnum.RtcmMessageValidationError;
                                        }
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                    }
                                    else if (rawDataLength < this.RawDataCursor)
                                    {
                                        messageResultStatus = ResultStatusEnum.RtcmMessageOverflowError; // 受信バッファに記録できるサイズを超えた
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                    }
                                }
                                break;
                        }
                        break;
                    #endregion

                    #region Ublox メッセージ受信
                    case ReceivingStatusEnum.ReceivingUbloxMessage:
                        switch (this.RawDataCursor)
                        {
                            case 1: // preamble byte 2
                                // If the second sync byte does not match, the frame is abandoned.
                                // That byte is not rescanned as a new preamble, so a 0xB5
                                // immediately followed by another preamble loses the second frame.
                                if (eat == UbloxPreamble2)
                                {
                                    this.RawData[this.RawDataCursor++] = eat;
                                    // The u-blox Fletcher checksum covers class, id, length and
                                    // payload, but not the two sync bytes, so it starts from zero
                                    // here.
                                    this.UbloxMessageChecksumA = 0;
                                    this.UbloxMessageChecksumB = 0;
                                }
                                else
                                {
                                    messageResultStatus = ResultStatusEnum.UbloxMessagePreambleError;
                                    this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                }
                                break;
                            case 2: // message class
                                this.RawData[this.RawDataCursor++] = eat;
                                this.UbloxMessageChecksumA += eat;
                                this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                this.UbloxMessageClass = eat;

                                if (!UbloxMessage.IsValidClass(this.UbloxMessageClass))
                                {
                                    messageResultStatus = ResultStatusEnum.UbloxMessageClassError;
                                    this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                }
                                break;
                            case 3: // ubxMessageId
                                this.RawData[this.RawDataCursor++] = eat;
                                this.UbloxMessageChecksumA += eat;
                                this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                break;
                            case 4: // message length low byte
                                this.RawData[this.RawDataCursor++] = eat;
                                this.UbloxMessageChecksumA += eat;
                                this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                this.UbloxMessagePayloadLength = eat;
                                break;
                            case 5: // message length high byte
                                this.RawData[this.RawDataCursor++] = eat;
                                this.UbloxMessageChecksumA += eat;
                                this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                // The payload length is little-endian. The cap bounds the frame at
                                // 6 + 2224 + 2 bytes, well inside RawData.
                                this.UbloxMessagePayloadLength |= (ushort)(eat << 8);

                                if (MaxUbloxMessagePayloadLength < this.UbloxMessagePayloadLength)
                                {
                                    messageResultStatus = ResultStatusEnum.UbloxMessagePayloadSizeError;
                                    this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                }
                                break;
                            default:    // head の 6 byte が確定した後の処理
                                this.RawData[this.RawDataCursor++] = eat;
                                // The cursor counts bytes stored so far, so up to header plus
                                // payload, each byte still feeds the checksum. The next byte is
                                // checksum A, which is held until the frame is complete.
                                if (this.RawDataCursor <= (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength))
                                {
                                    this.UbloxMessageChecksumA += eat;
                                    this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                }
                                else if (this.RawDataCursor >= (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength + UbloxMessageChecksumLength))
                                {
                                    if (this.RawDataCursor == (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength + UbloxMessageChecksumLength))  // メッセージ完成
                                    {
                                        // The two received checksum bytes are the last two stored
                                        // bytes, A first and then B.
                                        if (this.UbloxMessageChecksumA == this.RawData[this.RawDataCursor - 2] && this.UbloxMessageChecksumB == this.RawData[RawDataCursor - 1])
                                        {        // checksum 的にも OK
                                            result = UbloxMessage.CreateFrom(this.RawData, 0, this.RawDataCursor, false);
                                            messageResultStatus = ResultStatusEnum.UbloxMessageReceived;
                                            //次のメッセージに備える
                                        }
                                        else
                                        {
                                            messageResultStatus = ResultStatusEnum.UbloxMessageChecksumError;
                                        }
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;     // プリアンブル未検出
                                    }
                                    else // 受信バッファのサイズを超えた
                                    {
                                        messageResultStatus = ResultStatusEnum.UbloxMessageOverflowError;
                                        this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;     // プリアンブル未検出
                                    }
                                }
                                break;
                        }
                        break;
                    #endregion

                    #region Nmea メッセージ受信
                    case ReceivingStatusEnum.ReceivingNmeaMessage:
                        // A control character or DEL ends the sentence with an error, but the byte
                        // is still stored and the checks below still run. Because of this, a '*'
                        // is never seen here and the sentence simply ends.
                        if (eat < 0x20 || 0x7F <= eat)
                        {
                            // 制御コードと 7F DEL は NMEA メッセージとして不正
                            messageResultStatus = ResultStatusEnum.NmeaMessageError;
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }

                        this.RawData[this.RawDataCursor++] = eat;

                        // A sentence longer than MaxNmeaMessageLength is dropped without an error
                        // status. The cap keeps the cursor well inside RawData.
                        if (MaxNmeaMessageLength < this.RawDataCursor)
                        {
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }

                        if (eat == NmeaChecksumDivider)    // 0x2A（* チェックサム開始記号）
                        {
                            this.NmeaChecksumIndex = 0;
                            this.MessageReceivingStatus = ReceivingStatusEnum.ReceivingNmeaChecksum;
                        }
                        else
                        {
                            // The NMEA checksum is the XOR of every byte after '$' and before '*'.
                            // The '$' is not included because the value is reset to 0 when the
                            // preamble is detected.
                            this.NmeaChecksumCalced ^= eat;
                        }
                        break;

                    case ReceivingStatusEnum.ReceivingNmeaChecksum:
                        this.RawData[this.RawDataCursor++] = eat;
                        // Each of the two hex digits after '*' is converted. A negative result
                        // marks a non-hex byte and ends the sentence with an error status.
                        hex = Nmea0183Message.GetAsciiHex2Dec(eat);
                        if (hex < 0)
                        {
                            messageResultStatus = ResultStatusEnum.NmeaMessageError;
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }

                        if (this.NmeaChecksumIndex == 0)
                        {
                            // The first hex digit forms the high nibble and the second forms the
                            // low nibble. Example: "*4F" gives 0x4F.
                            this.NmeaChecksumInData = (byte)(hex << 4);
                            this.NmeaChecksumIndex++;
                        }
                        else
                        {
                            this.NmeaChecksumInData |= (byte)hex;

                            if (this.NmeaChecksumCalced == this.NmeaChecksumInData)
                            {
                                // Only the checksum is checked before CreateFrom. Any trailing
                                // CR/LF after the checksum arrives in WaitingPreamble state and is
                                // dropped there.
                                result = Nmea0183Message.CreateFrom(this.RawData, 0, this.RawDataCursor, false);
                                messageResultStatus = ResultStatusEnum.NmeaMessageReceived;
                            }
                            else
                            {
                                messageResultStatus = ResultStatusEnum.NmeaMessageError;
                            }
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }
                        break;
                        #endregion
                }
                #endregion
            }
            while (result == null);

            return messageResultStatus;

        }
        #endregion
    }

    public class AckMessage : AgriBusGPlusMessage
    {
        #region Enum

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
        public const int BinarySize = AgriBusGPlusMessage.MessageHeaderSize + AckMessagePayloadLength + AgriBusGPlusMessage.CrcSize;
        #endregion

        #region Property, Indexer
        public ResultEnum Result { get; set; }
        #endregion

        #region Constructor, Destructor
        public AckMessage() : this(MessageFunctionEnum.Command, AddressEnum.FirmwareUpdate, AddressEnum.Navi) { }
        public AckMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(BinarySize, MessageTypeEnum.FWUpdate, messageFunction, dstAddress, srcAddress)
        {
            this.PayloadLength = AckMessagePayloadLength;
        }
        #endregion

        #region Method

        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();
            // Bytes 12-13 are the two-byte ACK payload right after the 12-byte header: the result
            // code, then a zero byte. The CRC must be recalculated after them because it covers
            // the payload.
            this.BinaryData[12] = (byte)this.Result;
            this.BinaryData[13] = 0x00;
            this.UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                // A cast from byte to enum does not throw in C#, so unknown codes pass through as
                // values that are not named in ResultEnum.
                this.Result = (ResultEnum)this.BinaryData[12];
            }
            catch
            {
                // ドントケア
            }
        }

        public override void OverWriteWith(AgriBusGPlusMessage msg)
        {
            // Only the payload length is checked. The copy assumes msg.BinaryData holds at least
            // BinarySize bytes, which is 17.
            if (msg.PayloadLength != AckMessagePayloadLength) { throw new ArgumentException(); }
            for (var i = 0; i < BinarySize; i++)
            {
                this.BinaryData[i] = msg.BinaryData[i];
            }
            this.UpdateFromBinaryData();
        }
        #endregion
    }

    public class AgriBusGPlusMessage : IBinaryMessage
    {
        #region Const

        public const byte Preamble = 0xAD;
        public const int MessageHeaderSize = 12;
        public const int CrcSize = 3;
        public const int MaxMessageSize = 65536;


        public const int MinBinaryDataSize = MessageHeaderSize + CrcSize;
        public const int MaxBinaryDataSize = MessageHeaderSize + CrcSize + MaxMessageSize;
        public ulong TimeStamp { get; set; }        // 受信・送信時点の TimerCountUtility
        public uint DeviceTimeStamp { get; protected set; }     // 受信・送信時点のデバイスのミリ秒
        #endregion

        #region Property, Indexer
        public virtual ushort RawDataLength { get; protected set; }        // メッセージサイズ。プロパティにしてはいけないかもしれないが、送信される値に存在するので、プロパティで実装する。
        public virtual ushort PayloadLength { get; protected set; }

        public MessageTypeEnum MessageType { get; protected set; }

        public MessageFunctionEnum MessageFunction { get; set; }

        public AddressEnum DestinationAddress { get; set; }
        public AddressEnum SourceAddress { get; set; }

        public byte[] BinaryData { get; protected set; }

        public object SyncRoot { get; } = new object();
        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// This constructor leaves BinaryData null and is only used for Singleton, which CreateFrom
        /// points at the caller's buffer.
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

        public virtual void UpdateBinaryData()
        {
            var ct = Utility.TimerCountUtility.TimerCount;

            var mt = (ushort)this.MessageType;

            this.BinaryData[0] = AgriBusGPlusMessage.Preamble;
            // The header layout is: preamble, little-endian payload length, little-endian message
            // type, function, destination, source, then the low 32 bits of the timer count in
            // little-endian order.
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

        public void UpdateCrc24()
        {
            // CRC-24 covers the header plus payload and is written big-endian right after them,
            // which is the reverse of the little-endian header fields.
            var crc = Rtcm.Crc24.CalcFrom(this.BinaryData, (AgriBusGPlusMessage.MessageHeaderSize + this.PayloadLength));
            var ms = AgriBusGPlusMessage.MessageHeaderSize + this.PayloadLength + AgriBusGPlusMessage.CrcSize;

            this.BinaryData[ms - 3] = (byte)((crc >> 16) & 0xFF);
            this.BinaryData[ms - 2] = (byte)((crc >> 8) & 0xFF);
            this.BinaryData[ms - 1] = (byte)(crc & 0xFF);
        }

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

        public bool CheckTimeout(uint timeoutTimeMs) // 引数のタイムアウト値と比較して、自身がタイムアウトしているかどうかを bool で返す
        {
            // The subtraction is unsigned, so a TimeStamp that is newer than the current count
            // wraps to a large value and counts as timed out. A TimeStamp that was never set, and
            // so is 0, makes the message time out once the timer passes timeoutTimeMs.
            if (timeoutTimeMs > Utility.TimerCountUtility.TimerCount - this.TimeStamp)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Static Method

        /// <summary>
        /// Returns null for frames that are too short or fail the length or CRC check. Any frame
        /// that passes is stored in the one shared Singleton, which aliases binaryData without
        /// copying. The next call therefore replaces the previous result, and this is not
        /// thread-safe.
        /// </summary>
        public static AgriBusGPlusMessage CreateFrom(byte[] binaryData, int rawDataLength)
        {
            AgriBusGPlusMessage AgriBusGPlusDataConvert = null;

            // The size must be at least 15 bytes, the header plus the CRC, before any index is
            // read. A length too large for this class's limits throws instead of returning null.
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
                // The received CRC is read from the last three bytes, big-endian. It only counts
                // as valid if the length field also says the frame ends exactly there.
                uint rcrc = (UInt32)((binaryData[rawDataLength - 3] << 16) | (binaryData[rawDataLength - 2] << 8) | binaryData[rawDataLength - 1]);

                var fcrc = Rtcm.Crc24.CalcFrom(binaryData, (MessageHeaderSize + pl));
                var ms = MessageHeaderSize + pl + CrcSize;

                if ((ms == rawDataLength) && (rcrc == fcrc))
                {
                    try
                    {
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
        public static AgriBusGPlusMessage Singleton { get; } = new AgriBusGPlusMessage();   // 各メッセージクラスの Singleton インスタンス。
        #endregion
    }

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
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            byte frontHitchPositionData;
            if (this.FrontHitchAvailable)
            {
                // Position is clamped to 0-100 % and scaled by 2.5 into one byte. Example: 40 %
                // gives 100, and 100 % gives 250. The value 0xFF means no hitch is present.
                frontHitchPositionData = (byte)(Calc.TrimValue(this.FrontHitchPosition, 0, 100) * 2.5);
            }
            else
            {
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

            // Bytes 2-3, 9 and 15 of the payload are always filled with 0xFF.
            this.BinaryData[MessageHeaderSize + 2] = 0xFF;
            this.BinaryData[MessageHeaderSize + 3] = 0xFF;

            // PTO speed is sent as rpm times 8, as a little-endian uint16 on little-endian hosts.
            // Example: 540 rpm gives 4320. The cast to ushort happens before the clamp, so speeds
            // above 8191 rpm wrap instead of being limited to 0xFAFF. The sign of the speed is
            // dropped.
            Array.Copy(BitConverter.GetBytes(Utility.Calc.TrimValue((UInt16)(Math.Abs(this.FrontPtoSpeed) * 8), (UInt16)0, (UInt16)0xFAFF)), 0, this.BinaryData, MessageHeaderSize + 4, 2);

            this.BinaryData[MessageHeaderSize + 6] = (byte)this.FrontPtoEngagement;
            this.BinaryData[MessageHeaderSize + 7] = (byte)this.FrontPtoMode;
            this.BinaryData[MessageHeaderSize + 8] = (byte)this.FrontPtoEcoMode;
            this.BinaryData[MessageHeaderSize + 9] = 0xFF;

            Array.Copy(BitConverter.GetBytes(Utility.Calc.TrimValue((UInt16)(Math.Abs(this.RearPtoSpeed) * 8), (UInt16)0, (UInt16)0xFAFF)), 0, this.BinaryData, MessageHeaderSize + 10, 2);
            this.BinaryData[MessageHeaderSize + 12] = (byte)this.RearPtoEngagement;
            this.BinaryData[MessageHeaderSize + 13] = (byte)this.RearPtoMode;
            this.BinaryData[MessageHeaderSize + 14] = (byte)this.RearPtoEcoMode;
            this.BinaryData[MessageHeaderSize + 15] = 0xFF;

            this.UpdateCrc24();
        }

        #endregion
    }
    #endregion
}
