/*
 * Splits a mixed byte stream into framed messages of four kinds, each recognised by its first
 * byte. AppendByteArray copies incoming bytes into a ring buffer. GetNextMessage drains that
 * buffer one byte at a time through a state machine that gathers the current frame in RawData,
 * checks its length and checksum, and passes the bytes to the matching message type's CreateFrom.
 * All parsing state lives in fields, so a frame split across several appends resumes where it
 * stopped. Each ring cursor is written by only one of the two methods.
 */
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Messages.Nmea;
using Aid.Messages.Rtcm;
using Aid.Messages.Ubx;
using System;


namespace Aid.AgriBusCore
{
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
        /// <summary>
        /// The ring keeps one slot empty to tell full from empty, so at most ReceiveRingBufferSize
        /// − 1 bytes can wait unread.
        /// </summary>
        public const int ReceiveRingBufferSize = RawDataSize * 2;
        public const int MaxNmeaMessageLength = 300;
        public const ushort UbloxMessageHeaderLength = 6;
        /// <summary>
        /// UBX carries two checksum bytes, CK_A and CK_B, after the payload.
        /// </summary>
        public const int UbloxMessageChecksumLength = 2;  // ChecksumLength(1) * 2
        public const ushort MaxUbloxMessagePayloadLength = 2224;

        /// <summary>
        /// AppendByteArray is the only writer of the write cursor, and GetNextMessage is the only
        /// writer of the read cursor. Both stay in 0..ReceiveRingBufferSize−1.
        /// </summary>
        private volatile int ReceiveRingBufferWriteCursor;
        private volatile int ReceiveRingBufferReadCursor;
        #endregion

        #region Enum

        /// <summary>
        /// Tracks which frame type is being collected between calls. Any error or finished frame
        /// returns it to WaitingPreamble.
        /// </summary>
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
        /// <summary>
        /// Number of bytes of the current frame held in RawData. It is also the index where the
        /// next byte goes.
        /// </summary>
        private int RawDataCursor { get; set; }
        private int MessageLength { get; set; } // メッセージ長を格納するため、プロパティとして実装
        /// <summary>
        /// Running 8-bit Fletcher sums for a UBX frame, kept over class, id, length and payload.
        /// </summary>
        private byte UbloxMessageChecksumA { get; set; }
        private byte UbloxMessageChecksumB { get; set; }
        private byte UbloxMessageClass { get; set; }
        private byte UbloxMessageId { get; set; }
        private ushort UbloxMessagePayloadLength { get; set; }
        /// <summary>
        /// XOR of the NMEA characters between '$' and '*', compared later with the two hex digits
        /// that follow '*'.
        /// </summary>
        private byte NmeaChecksumCalced { get; set; }
        private byte NmeaChecksumInData { get; set; }
        private int NmeaChecksumIndex { get; set; }
        private byte[] ReceiveRingBuffer { get; } = new byte[ReceiveRingBufferSize];
        /// <summary>
        /// Holds only the frame being assembled, starting at index 0. The next frame overwrites it.
        /// </summary>
        public byte[] RawData { get; } = new byte[RawDataSize];
        /// <summary>
        /// The same dictionary instance is passed to RtcmMessage.CreateFrom for every RTCM frame
        /// over the decoder's lifetime.
        /// </summary>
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
            // Drops the stored count, so bytes that did not fit in the ring are discarded
            // silently.
            this.AppendByteArray(byteArray, 0, byteArray.Length);
        }

        /// <returns>格納できたデータサイズ</returns>
        public int AppendByteArray(ReadOnlySpan<byte> bytes)
        {
            // Copies the span into a new array first, because the worker overload takes an array.
            return this.AppendByteArray(bytes.ToArray(), 0, bytes.Length);
        }

        /// <returns>格納できたデータサイズ</returns>
        public int AppendByteArray(byte[] bytes, int startIndex, int length)
        {
            if (bytes.Length < startIndex + length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Free space with one slot kept empty. For example, with both cursors at 0 it gives (0
            // − 1 + size) % size = size − 1. With the write cursor one behind the read cursor it
            // gives 0.
            var available = (this.ReceiveRingBufferReadCursor - (this.ReceiveRingBufferWriteCursor + 1) + ReceiveRingBufferSize) % ReceiveRingBufferSize;

            if (available < length)
            {
                // Stores only as much as fits and reports that smaller count to the caller.
                length = available;
            }

            for (var i = 0; i < length; i++)
            {
                var ringBufferIndex = (this.ReceiveRingBufferWriteCursor + i) % ReceiveRingBufferSize;
                this.ReceiveRingBuffer[ringBufferIndex] = bytes[startIndex + i];
            }

            // The write cursor is published only after all bytes are copied, so the reader never
            // sees slots that are not yet filled.
            this.ReceiveRingBufferWriteCursor = (this.ReceiveRingBufferWriteCursor + length) % ReceiveRingBufferSize;

            return length;
        }

        /// <summary>
        /// Consumes bytes until a call to CreateFrom returns a message or the ring is empty. Error
        /// statuses do not end the loop; scanning continues, and the returned status is the last
        /// one set. A call can therefore return an error with a null result, or a later success
        /// that replaces an earlier error. Bytes already consumed are not rescanned after an error.
        /// </summary>
        public ResultStatusEnum GetNextMessage(ref IBinaryMessage? result)
        {
            var messageResultStatus = ResultStatusEnum.NoMessage;
            result = null;

            do
            {
                // 受信中にカーソルの位置が更新されるので、ローカル変数に格納する
                var writeCursor = this.ReceiveRingBufferWriteCursor % ReceiveRingBufferSize;

                #region カーソルの現在位置に情報がなければ break
                if (this.ReceiveRingBufferReadCursor == writeCursor)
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
                        // Every byte is stored at RawData[0] while searching. Bytes that start no
                        // frame are dropped on the next pass, and this is how trailing CR/LF after
                        // an NMEA checksum are skipped.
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
                                // The '$' itself is left out of the XOR, which starts from zero
                                // here.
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
                                // Little-endian payload length. For example, bytes 0x10, 0x00 give
                                // 16.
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
                                    // The header and CRC sizes come from AgriBusMessage. The frame
                                    // is complete when the cursor reaches their sum plus the
                                    // payload length.
                                    var messageSize = AgriBusMessage.MessageHeaderSize + this.MessageLength + AgriBusMessage.CrcSize;
                                    if (messageSize == this.RawDataCursor)  // 成功  推定されたメッセージ長と一致
                                    {
                                        result = AgriBusMessage.CreateFrom(this.RawData, this.RawDataCursor);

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
                                // Big-endian, keeping the low 10 bits. For example, bytes 0x00,
                                // 0x13 give 19, so the frame is 3 + 19 + 3 = 25 bytes. At most
                                // 1023 + 6 bytes are possible, and the top six bits of byte 1 are
                                // ignored.
                                var len12 = (uint)this.RawData[1] << 8 | this.RawData[2];
                                this.MessageLength = (int)len12 & 0x3ff;
                                break;
                            default:
                                this.RawData[this.RawDataCursor++] = eat;
                                {
                                    var rawDataLength = 3 + this.MessageLength + 3; // ヘッダ + メッセージ + CRC
                                    if (rawDataLength == this.RawDataCursor) // 成功
                                    {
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
                                // The checksums are reset here, so they cover only the bytes from
                                // the class onward, never the two sync bytes.
                                if (eat == UbloxPreamble2)
                                {
                                    this.RawData[this.RawDataCursor++] = eat;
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
                                // Fletcher step: A adds the byte and B adds the new A. Both are
                                // bytes, so they wrap modulo 256 in the default unchecked context.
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
                                // Little-endian payload length. A value over
                                // MaxUbloxMessagePayloadLength is rejected before any payload byte
                                // is read.
                                this.UbloxMessagePayloadLength |= (ushort)(eat << 8);

                                if (MaxUbloxMessagePayloadLength < this.UbloxMessagePayloadLength)
                                {
                                    messageResultStatus = ResultStatusEnum.UbloxMessagePayloadSizeError;
                                    this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                                }
                                break;
                            default:    // head の 6 byte が確定した後の処理
                                this.RawData[this.RawDataCursor++] = eat;
                                // With payload length 4, payload bytes land at indexes 6–9, so the
                                // cursor reads 7–10 here and each byte enters the checksum. Index
                                // 10, CK_A, falls between the two branches and is only stored.
                                // Index 11 makes the cursor 12 and completes the frame, which is
                                // compared against RawData[10] and RawData[11]. With payload 0,
                                // the frame completes at cursor 8.
                                if (this.RawDataCursor <= (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength))
                                {
                                    this.UbloxMessageChecksumA += eat;
                                    this.UbloxMessageChecksumB += this.UbloxMessageChecksumA;
                                }
                                else if (this.RawDataCursor >= (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength + UbloxMessageChecksumLength))
                                {
                                    if (this.RawDataCursor == (this.UbloxMessagePayloadLength + UbloxMessageHeaderLength + UbloxMessageChecksumLength))  // メッセージ完成
                                    {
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
                        // Only printable ASCII 0x20–0x7E is accepted between '$' and '*'.
                        if (eat < 0x20 || 0x7F <= eat)
                        {
                            // 制御コードと 7F DEL は NMEA メッセージとして不正
                            messageResultStatus = ResultStatusEnum.NmeaMessageError;
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }

                        this.RawData[this.RawDataCursor++] = eat;

                        // Past MaxNmeaMessageLength bytes the search restarts without changing the
                        // status, so an overlong sentence is dropped silently.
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
                            // For example, "$AB*" gives 0x41 ^ 0x42 = 0x03, so the sentence must
                            // end in "*03".
                            this.NmeaChecksumCalced ^= eat;
                        }
                        break;

                    case ReceivingStatusEnum.ReceivingNmeaChecksum:
                        this.RawData[this.RawDataCursor++] = eat;
                        // A negative result marks a character that is not a hex digit.
                        hex = Nmea0183Message.GetAsciiHex2Dec(eat);
                        if (hex < 0)
                        {
                            messageResultStatus = ResultStatusEnum.NmeaMessageError;
                            this.MessageReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
                        }

                        if (this.NmeaChecksumIndex == 0)
                        {
                            // The first digit is the high nibble and the second the low, so "4F"
                            // gives 0x40 | 0x0F = 0x4F.
                            this.NmeaChecksumInData = (byte)(hex << 4);
                            this.NmeaChecksumIndex++;
                        }
                        else
                        {
                            this.NmeaChecksumInData |= (byte)hex;

                            if (this.NmeaChecksumCalced == this.NmeaChecksumInData)
                            {
                                // The frame passed on runs from '$' through the second checksum
                                // digit. Any following CR/LF is not part of it.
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
}
