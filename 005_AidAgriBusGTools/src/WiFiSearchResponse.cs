/*
 * Parses a WiFi scan response holding a count followed by 16 fixed-size access point slots.
 * OverWriteWith checks the payload length and copies the bytes, then UpdateFromBinaryData reads
 * the count and fills every slot's SSID, auth mode and RSSI in payload order. Slots beyond ApNum
 * are parsed as well, so callers use ApNum to know how many are meaningful.
 */
using System;

using static Aid.AgriBusConnect.AgriBusMessage;
using Aid.AgriBusConnect;

namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> WiFi検索応答メッセージのAgriBusメッセージです。
    /// </summary>
    //------------------------------------------------------------------------
    public class WiFiSearchResponse : AgriBusMessage
    {
        private const int SSID_LENGTH = 33;
        private const int MAX_ACCESS_POINT_NUM = 16;
        /// <summary>
        /// 1 count byte + 33 × 16 SSID bytes + 16 auth bytes + 16 RSSI bytes = 561, which matches
        /// 16 slots of 35 bytes plus the count byte.
        /// </summary>
        public const ushort WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH = 1 + SSID_LENGTH * MAX_ACCESS_POINT_NUM + MAX_ACCESS_POINT_NUM + MAX_ACCESS_POINT_NUM;

        public const int WIFI_SEARCH_MESSAGE_BINARY_SIZE = AGRIBUS_NET_HEADER_SIZE + WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH + AGRIBUS_FOOTER_SIZE;

        public byte ApNum { get; set; }

        public class AccessPoint
        {
            /// <summary>
            /// Each of the 33 bytes becomes one char as-is, including trailing zeros.
            /// </summary>
            public char[] ssid { get; set; } = new char[SSID_LENGTH];

            public byte auth_mode { get; set; }

            /// <summary>
            /// Signed, so a raw byte 0xC4 is read as -60.
            /// </summary>
            public sbyte rssi { get; set; }

        }

        /// <summary>
        /// The default constructor fills all 16 slots, and UpdateFromBinaryData writes into those
        /// existing objects.
        /// </summary>
        public AccessPoint[] AccessPoints = new AccessPoint[MAX_ACCESS_POINT_NUM];


        //------------------------------------------------------------------------
        public WiFiSearchResponse()
            : base(WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH)
        {
            for (int i = 0; i < AccessPoints.Length; i++)
            {
                AccessPoints[i] = new AccessPoint();
            }
        }
        //------------------------------------------------------------------------
        public WiFiSearchResponse(AddressEnum dstAddress, AddressEnum srcAddress)
            : base(WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH, MsgTypeEnum.WiFiSearch, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }


        #region ペイロードデータ編集メソッド
        //------------------------------------------------------------------------
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();


            UpdateCrc24();
        }
        //------------------------------------------------------------------------
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                int i = 0;
                // The first payload byte is the access point count; i then moves through the
                // payload one byte at a time.
                ApNum = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i++];
                // Slots are interleaved: slot j starts at offset 1 + 35 × j, with 33 SSID bytes
                // followed by auth mode and RSSI.
                for (int j = 0; j < MAX_ACCESS_POINT_NUM; j++)
                {
                    for (int s = 0; s < SSID_LENGTH; s++)
                    {
                        AccessPoints[j].ssid[s] = (char)BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i++];
                    }
                    AccessPoints[j].auth_mode = BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i++];
                    AccessPoints[j].rssi = (sbyte)BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i++];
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
            // A payload of the wrong length is rejected before any copy; a matching one copies
            // WIFI_SEARCH_MESSAGE_BINARY_SIZE bytes and reparses.
            if (msg.PayloadLength != WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < WIFI_SEARCH_MESSAGE_BINARY_SIZE; i++)
            {
                BinaryData[i] = msg.BinaryData[i];
            }

            UpdateFromBinaryData();
        }
        #endregion
    }
}
