/*
 * Wraps a UBX high-precision ECEF position reply carried in an AgriBus serial-data message and
 * extracts only the position accuracy. OverWriteWith rejects the wrong message type or payload
 * length. It copies the bytes only when the UBX header and length match, and then reparses. The
 * object is only read from received data, so UpdateBinaryData does nothing.
 */
using System;

using static Aid.AgriBusConnect.AgriBusMessage;
using Aid.AgriBusConnect;

namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> UBX測位高精度応答メッセージ コマンドID:25 サブコマンド:01 のAgriBusメッセージです。
    /// </summary>
    //------------------------------------------------------------------------
    public class UbxNavHpposEcefMessage : AgriBusMessage
    {
        public const int UBX_HEADER_SIZE = 6;
        /// <summary>
        /// 36 is the 6-byte UBX header plus 28 (0x1C, the length checked in OverWriteWith) plus 2
        /// bytes after them.
        /// </summary>
        public const ushort UBXNAVHPPOSECEF_MESSAGE_LENGTH = 36;
        public const int UBXNAVHPPOSECEF_MESSAGE_BINARY_SIZE = AGRIBUS_HEADER_SIZE + UBXNAVHPPOSECEF_MESSAGE_LENGTH + AGRIBUS_FOOTER_SIZE;

        // 取得メッセージによる情報
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 測位精度 [0.1mm]のを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> 測位精度 [0.1mm]を指定／取得します。</value>
        //------------------------------------------------------------------------
        public UInt32 PAcc { get; set; }


        //------------------------------------------------------------------------
        public UbxNavHpposEcefMessage()
            : base(UBXNAVHPPOSECEF_MESSAGE_LENGTH)
        {
            this.PayloadLength = UBXNAVHPPOSECEF_MESSAGE_LENGTH;
        }

        public override void UpdateBinaryData()
        {
        }
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // PAcc comes from payload bytes 30 to 33, little-endian, which is offset 24 after the
            // 6-byte UBX header. Example: 10 27 00 00 gives 10000.
            PAcc = (uint)(BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 30] | BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 31] << 8 | BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 32] << 16 | BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 33] << 24);
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 指定のAgriBusメッセージと上書きを行います。
        /// </summary>
        /// <param name="msg"><b>[I/-]</b> 指定のAgriBusメッセージが指定されます。</param>
        //------------------------------------------------------------------------
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MsgTypeEnum.SerialData)
            {
                throw new ArgumentException();
            }
            // Unlike the configuration reply, the payload length must match exactly, or an
            // exception is thrown.
            if (msg.PayloadLength != UBXNAVHPPOSECEF_MESSAGE_LENGTH)
            {
                throw new ArgumentException();
            }
            // The header check includes the UBX length bytes 0x1C 0x00. On a mismatch nothing is
            // copied, and the previous bytes are parsed again below.
            if (msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 0] == 0xB5 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 1] == 0x62 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 2] == 0x01 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 3] == 0x13 &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 4] == 0x1C &&
                msg.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 5] == 0x00)
            {
                for (int i = 0; i < UBXNAVHPPOSECEF_MESSAGE_BINARY_SIZE; i++)
                {
                    BinaryData[i] = msg.BinaryData[i];
                }
            }

            UpdateFromBinaryData();
        }
    }
}
