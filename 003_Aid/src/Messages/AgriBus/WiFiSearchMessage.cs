/*
 * Parses the Wi-Fi scan response, which is one count byte followed by 16 fixed 35-byte access
 * point records, 561 bytes in all. OverWriteWith rejects any other payload length, copies through
 * the base class and then calls UpdateFromBinaryData. That method fills the preallocated
 * AccessPoints array slot by slot.
 */
using System.Text;

namespace Aid.Messages.AgriBus
{
    /// <summary>
    /// WiFi検索レスポンスメッセージ
    /// </summary>
    public class WiFiSearchMessage : AgriBusMessage
    {
        /// <summary>
        /// SSIDの長さ [byte(文字)]
        /// </summary>
        private const int SSID_LENGTH = 33;

        /// <summary>
        /// 最大アクセスポイント数 [個]
        /// </summary>
        private const int MAX_ACCESS_POINT_NUM = 16;

        /// <summary>
        /// WiFiSearch後の返信(WiFiSearchMessageResponse)のペイロードの長さ[byte]
        /// </summary>
        public const ushort WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH = 1/*AP_NUM分*/ + 35/*1つのアクセスポイント情報分(33+1+1)*/ * MAX_ACCESS_POINT_NUM;

        /// <summary>
        /// アクセスポイントの数
        /// </summary>
        public byte ApNum { get; set; }

        /// <summary>
        /// アクセスポイントの配列
        /// </summary>
        public AccessPoint[] AccessPoints = new AccessPoint[MAX_ACCESS_POINT_NUM];

        /// <summary>
        /// WiFi検索メッセージを設定するコンストラクタ
        /// </summary>
        public WiFiSearchMessage() : base(WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH)
        {
            // Every slot is filled up front, so parsing can assign into existing objects and
            // readers never see a null entry.
            for (int i = 0; i < AccessPoints.Length; i++)
            {
                AccessPoints[i] = new AccessPoint();
            }
        }

        /// <summary>
        /// Payloadの中身からWiFi検索メッセージを適用する
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Any exception is swallowed. Records parsed before it keep their new values, and
            // later slots keep their previous ones.
            try
            {
                // アクセスポイントの数
                ApNum = Payload[0];

                // 各アクセスポイント
                for (int i = 0; i < MAX_ACCESS_POINT_NUM; i++)
                {
                    // Record i starts at byte 1 + i*35. For i = 2 that is byte 71, with the auth
                    // mode at 104 and the RSSI at 105. All 16 records are parsed whatever ApNum
                    // says, so entries past ApNum hold whatever bytes the payload carries there.
                    var ap = Payload.Slice(1 + i * 35, 35);
                    // SSID(33byte) -文字列は33byteもらっているが、フレームサイズやデバイス側で生成できるバイト数から32byteで使用する
                    var ssidBytes = ap.Slice(0, SSID_LENGTH);
                    // The SSID is decoded as ASCII, trimmed of whitespace and then of NULs at both
                    // ends.
                    string ssid = Encoding.ASCII.GetString(ssidBytes).Trim().Trim((char)0);

                    // 認証モード
                    byte authMode = ap[SSID_LENGTH];
                    // RSSI
                    sbyte rssi = (sbyte)ap[SSID_LENGTH + 1];

                    // 格納
                    AccessPoints[i].SSID = ssid;
                    AccessPoints[i].AuthMode = authMode;
                    // The RSSI byte is read as signed, so 0xC0 becomes -64.
                    AccessPoints[i].RSSI = rssi;
                }
            }
            catch { }
        }

        /// <summary>
        /// 引数msgのメッセージで上書きする
        /// </summary>
        /// <param name="msg">上書きするメッセージ</param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Payloadの長さが間違っていたら処理しない
            if (msg.PayloadLength != WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH)
            {
                // A wrong length stops the copy before any access point changes.
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

        /// <summary>
        /// WiFiに認識したアクセスポイント情報(AccessPoint)クラス
        /// </summary>
        public class AccessPoint
        {
            /// <summary>
            /// SSID(アクセスポイントを一意に定める文字列)
            /// </summary>
            public string SSID { get; set; } = string.Empty;

            /// <summary>
            /// WiFi認証を行う仕組みに関する情報(wifi_auth_mode_tに対応)
            /// </summary>
            public byte AuthMode { get; set; }

            /// <summary>
            /// 受信信号強度(dBmで-32から-98までの値)
            /// </summary>
            public sbyte RSSI { get; set; }
        }
    }
}
