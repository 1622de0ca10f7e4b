/*
 * Parses a WiFi configuration response that carries a 32-character SSID followed by a 32-byte PSK.
 * OverWriteWith checks the payload length, copies the raw bytes, and splits them into the Ssid and
 * Psk arrays. UpdateBinaryData fills the payload with zeros before the base update and the CRC, so
 * the two arrays are never written back into the message.
 */
using System;

using static Aid.AgriBusConnect.AgriBusMessage;
using Aid.AgriBusConnect;

namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> WiFi応答メッセージ コマンドID:42 サブコマンド:05 のAgriBusメッセージです。
    /// </summary>
    //------------------------------------------------------------------------
    public class WiFiConfigsResponse : AgriBusMessage
    {
        /// <summary>
        /// 32 SSID bytes plus 32 PSK bytes gives a 64-byte payload.
        /// </summary>
        public const ushort WIFI_SET_MESSAGE_PAYLOAD_LENGTH = 32 + 32;
        /// <summary>
        /// This is the number of bytes OverWriteWith copies from the incoming message.
        /// </summary>
        public const int WIFI_SET_MESSAGE_BINARY_SIZE = AGRIBUS_NET_HEADER_SIZE + WIFI_SET_MESSAGE_PAYLOAD_LENGTH + AGRIBUS_FOOTER_SIZE;

        private const int SSID_LENGTH = 32;
        private const int PSK_LENGTH = 32;


        /// <summary>
        /// Each byte becomes one char as-is, so a short SSID keeps its padding bytes in the array.
        /// </summary>
        public char[] Ssid { get; set; } = new char[SSID_LENGTH];
        public byte[] Psk { get; set; } = new byte[PSK_LENGTH];


        //------------------------------------------------------------------------
        public WiFiConfigsResponse()
            : base(WIFI_SET_MESSAGE_PAYLOAD_LENGTH)
        {
        }
        //------------------------------------------------------------------------
        public WiFiConfigsResponse(AddressEnum dstAddress, AddressEnum srcAddress)
            : base(WIFI_SET_MESSAGE_PAYLOAD_LENGTH, MsgTypeEnum.WiFiConfigs, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }


        #region ペイロードデータ編集メソッド
        //------------------------------------------------------------------------
        public override void UpdateBinaryData()
        {
            // Zeroes all 64 payload bytes before the base update.
            for (int i = 0; i < WIFI_SET_MESSAGE_PAYLOAD_LENGTH; i++)
            {
                BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i] = 0;
            }

            base.UpdateBinaryData();

            // Runs last, so the CRC is computed over the finished bytes.
            UpdateCrc24();
        }
        //------------------------------------------------------------------------
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                for (int i = 0; i < SSID_LENGTH; i++)
                {
                    // SSID bytes occupy payload offsets 0 to 31.
                    Ssid[i] = (char)BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i];
                }
                for (int i = 0; i < PSK_LENGTH; i++)
                {
                    // PSK bytes follow at offsets 32 to 63.
                    Psk[i] = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + SSID_LENGTH + i];
                }
            }
            catch { }
        }
        #endregion
        
        #region 状態取得メソッド
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 指定のAgriBusメッセージと上書きを行います。
        /// </summary>
        /// <param name="msg"><b>[I/-]</b> 指定のAgriBusメッセージが指定されます。</param>
        //------------------------------------------------------------------------
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // A payload of the wrong length is rejected before any copy, leaving this object
            // unchanged.
            if (msg.PayloadLength != WIFI_SET_MESSAGE_PAYLOAD_LENGTH)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < WIFI_SET_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }

            UpdateFromBinaryData();
        }
        #endregion
    }
}
