/*
 * Holds a received UBX configuration read reply carried in an AgriBus serial-data message and
 * extracts TMODE values from it. OverWriteWith checks the message type and UBX header, copies the
 * raw bytes in, and calls UpdateFromBinaryData. That method walks the key/value list, keeping the
 * mode together with its previous value, plus the fixed-position accuracy. Because one object is
 * updated reply after reply, the previous-mode tracking works. UpdateBinaryData does nothing
 * because this message is only received.
 */
using System;

using static Aid.AgriBusConnect.AgriBusMessage;
using Aid.AgriBusConnect;

namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> UBX設定応答メッセージ コマンドID:25 サブコマンド:03 のAgriBusメッセージです。
    /// </summary>
    //------------------------------------------------------------------------
    public class UbxCfgValgetMessage : AgriBusMessage
    {
        public const int UBX_HEADER_SIZE = 6;
        /// <summary>
        /// A fixed 256-byte payload buffer. UBXCFGVALGET_MESSAGE_BINARY_SIZE adds the header and
        /// footer and is the number of bytes OverWriteWith copies.
        /// </summary>
        public const ushort UBXCFGVALGET_MESSAGE_LENGTH = 256;
        public const int UBXCFGVALGET_MESSAGE_BINARY_SIZE = AGRIBUS_HEADER_SIZE + UBXCFGVALGET_MESSAGE_LENGTH + AGRIBUS_FOOTER_SIZE;


        // キー値は、セットアップマニュアルで確認可能
        public const uint CFG_TMODE_MODE_KEY = 0x20030001;
        public const uint CFG_TMODE_FIXED_POS_ACC_KEY = 0x4003000F;

        // 受信メッセージによる情報
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 現在のTMODEの状態を取得・設定します。※前回の値です。
        /// </summary>
        /// <value><b>【R/W】</b> 現在のTMODEの状態を指定／取得します。</value>
        //------------------------------------------------------------------------
        public byte? TmodeModePreviousValue { get; set; }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 現在のTMODEの状態を取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> 現在のTMODEの状態を指定／取得します。</value>
        //------------------------------------------------------------------------
        public byte TmodeModeCurrentValue { get; set; }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 基準局設置精度の値を取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> 基準局設置精度の値を指定／取得します。</value>
        //------------------------------------------------------------------------
        public UInt32 TmodeFixedPosAccValue { get; set; }

        public UbxCfgValgetMessage()
            : base(UBXCFGVALGET_MESSAGE_LENGTH)
        {
            // PayloadLength is set to the full 256-byte buffer size.
            this.PayloadLength = UBXCFGVALGET_MESSAGE_LENGTH;
        }

        public override void UpdateBinaryData()
        {
        }
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Any out-of-range read ends parsing silently and keeps the values decoded so far.
            try
            {
                // The UBX length sits at bytes 4 and 5, little-endian, and counts bytes after the
                // 6-byte UBX header.
                int payloadLength = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 4] | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 5] << 8);
                byte version = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6];
                byte layer = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 7]; // 未使用
                ushort position = (ushort)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 8] | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 9] << 8)); // 未使用
                // i is an offset from the start of the UBX payload (header offset + 6). The first
                // key is read at i = 4, after the four bytes read as version, layer and position,
                // and the loop stops once i reaches the length.
                for (int i = 4; i < payloadLength; ) // 4は不明
                {
                    uint data1 = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 0] | (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 1] << 8) | (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 2] << 16) | (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 3] << 24);

                    // The value size comes from the high nibble of the key's top byte. Example:
                    // CFG_TMODE_MODE_KEY has top byte 0x20, giving 2, so one value byte is read
                    // and i advances by 5. CFG_TMODE_FIXED_POS_ACC_KEY has 0x40, giving 4, so four
                    // bytes are read and i advances by 8.
                    uint size = (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 3] >> 4); // Layer(0xC0) + Size(0x00)からサイズを算出
                    uint data2 = 0;
                    switch (size)
                    {
                        // Sizes 1 and 2 both occupy one value byte.
                        case 0x01:
                        case 0x02:
                            data2 = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 4];
                            i += 5; // Key + 1
                            break;
                        case 0x03:
                            data2 = (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 4] | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 5] << 8));
                            i += 6; // Key + 2
                            break;
                        case 0x04:
                            data2 = (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 4] | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 5] << 8) | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 6] << 16) | (BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6 + i + 7] << 24));
                            i += 8; // Key + 4
                            break;
                        // An 8-byte value is skipped without being read, so data2 stays 0 for it.
                        case 0x05:
                            i += 12; // Key + 8
                            break;
                    }

                    switch (data1)
                    {
                        case CFG_TMODE_MODE_KEY:
                            // Example: a first reply with mode 2 sets previous 2 and current 2. A
                            // later reply with mode 0 sets previous 2 and current 0.
                            TmodeModePreviousValue = TmodeModePreviousValue != null ? TmodeModeCurrentValue : (byte)data2;
                            TmodeModeCurrentValue = (byte)data2;
                            break;
                        case CFG_TMODE_FIXED_POS_ACC_KEY:
                            TmodeFixedPosAccValue = data2;

                            break;
                    }
                }
            }
            catch { }
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 指定のAgriBusメッセージと上書きを行います。
        /// </summary>
        /// <param name="msg"><b>[I/-]</b> 指定のAgriBusメッセージが指定されます。</param>
        //------------------------------------------------------------------------
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Anything other than serial data is rejected before any bytes are copied.
            if (msg.MessageType != MsgTypeEnum.SerialData)
            {
                throw new ArgumentException();
            }

            // Bytes are copied only when the UBX class and id match. Otherwise the old bytes stay,
            // and the parse below reads them again.
            if (msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 0] == 0xB5 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 1] == 0x62 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 2] == 0x06 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 3] == 0x8B)
            {
                // Copies a fixed length, so msg.BinaryData must be at least that long. This copy
                // is outside the parser's try block.
                for (int i = 0; i < UBXCFGVALGET_MESSAGE_BINARY_SIZE; i++)
                {
                    BinaryData[i] = msg.BinaryData[i];
                }
            }

            // Runs even when nothing was copied. Parsing the same bytes again moves
            // TmodeModePreviousValue to the current value.
            UpdateFromBinaryData();
        }
    }
}
