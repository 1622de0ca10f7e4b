/*
 * Carries the Wi-Fi node's state notice in a 13-byte payload. It holds one state byte, then the
 * IPv4 address, subnet mask and default gateway, four bytes each in that order. OverWriteWith
 * checks the length and copies through the base class, and UpdateFromBinaryData then fills the
 * properties from those bytes. Serialization does not read the properties; it writes a fixed
 * placeholder payload instead.
 */
namespace Aid.Messages.AgriBus
{
    /// <summary>
    /// wifi State通知メッセージ
    /// </summary>
    public class WiFiStatusMessage : AgriBusMessage
    {
        /// <summary>
        /// WiFiConfig後の返信(WiFiMessageStateResponse)のペイロードの長さ[byte]
        /// </summary>
        public const ushort WIFI_STATE_MESSAGE_PAYLOAD_LENGTH = 1/*State*/ + 4/*IP*/ + 4/*SubnetMask*/ + 4/*Gateway*/;

        /// <summary>
        /// WiFiの接続状態を示す列挙型
        /// </summary>
        public enum WiFiStatusEnum : int
        {
            /// <summary>
            /// [0]WiFiが無効、またはWiFiを利用していない
            /// </summary>
            Idle = 0,
            /// <summary>
            /// [1]接続するWiFiルータが見つからない
            /// </summary>
            NoSsidAvailable,
            /// <summary>
            /// [2]WiFi探索完了
            /// </summary>
            ScanCompleted,
            /// <summary>
            /// [3]WiFiルータに接続できている
            /// </summary>
            Connected,
            /// <summary>
            /// [4]WiFiルータに接続できない。WiFiルータ側で認証エラーが発生する等
            /// </summary>
            ConnectFailed,
            /// <summary>
            /// [5]一旦はWiFiルータに接続したがなんらかの理由で切断された。電源断等でしばらくルータから返信がない場合も該当する
            /// </summary>
            ConnectionLost,
            /// <summary>
            /// [6]WiFi接続が切断された
            /// </summary>
            Disconnected,
            /// <summary>
            /// その他
            /// </summary>
            Stopped = 0xFF,

            // Names the settings app shows.
            NotConnected = Disconnected,
            /// <summary>
            /// These names reuse existing values: EnumeratingDone equals Connected (3), Failed
            /// equals ConnectFailed (4) and NotConnected equals Disconnected (6). Which name
            /// Enum.ToString prints for a shared value is not defined.
            /// </summary>
            EnumeratingDone = Connected,
            Failed = ConnectFailed,
            /// <summary>
            /// Values 7 to 10 continue after Disconnected and do not clash with the other members.
            /// </summary>
            EnumeratingAp = 7,
            Connecting = 8,
            Authenticating = 9,
            Unknown = 10,
        }

        /// <summary>
        /// Wi-Fi接続の状態(WiFiMessageState)
        /// </summary>
        public WiFiStatusEnum State { get; set; }
        /// <summary>
        /// Wi-Fiから割り当てられたIPアドレスの上位第1オクテット(8-bit)
        /// </summary>
        public byte Ip1 { get; set; }
        /// <summary>
        /// Wi-Fiから割り当てられたIPアドレスの上位第2オクテット(8-bit)
        /// </summary>
        public byte Ip2 { get; set; }
        /// <summary>
        /// Wi-Fiから割り当てられたIPアドレスの上位第3オクテット(8-bit)
        /// </summary>
        public byte Ip3 { get; set; }
        /// <summary>
        /// Wi-Fiから割り当てられたIPアドレスの上位第4オクテット(8-bit)
        /// </summary>
        public byte Ip4 { get; set; }
        /// <summary>
        /// サブネットマスクの第1オクテット(8-bit)
        /// </summary>
        public byte SubnetMask1 { get; set; }
        /// <summary>
        /// サブネットマスクの第2オクテット(8-bit)
        /// </summary>
        public byte SubnetMask2 { get; set; }
        /// <summary>
        /// サブネットマスクの第3オクテット(8-bit)
        /// </summary>
        public byte SubnetMask3 { get; set; }
        /// <summary>
        /// サブネットマスクの第4オクテット(8-bit)
        /// </summary>
        public byte SubnetMask4 { get; set; }
        /// <summary>
        /// デフォルトゲートウェイの第1オクテット(8-bit)
        /// </summary>
        public byte Gateway1 { get; set; }
        /// <summary>
        /// デフォルトゲートウェイの第2オクテット(8-bit)
        /// </summary>
        public byte Gateway2 { get; set; }
        /// <summary>
        /// デフォルトゲートウェイの第3オクテット(8-bit)
        /// </summary>
        public byte Gateway3 { get; set; }
        /// <summary>
        /// デフォルトゲートウェイの第4オクテット(8-bit)
        /// </summary>
        public byte Gateway4 { get; set; }

        /// <summary>
        /// WiFi状態メッセージのコンストラクタ
        /// </summary>
        public WiFiStatusMessage() : base(WIFI_STATE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        /// <summary>
        /// WiFi状態メッセージをPayloadに格納
        /// </summary>
        public override void UpdateBinaryData()
        {
            // 0xFF:有効な値ではないので誤入力を防ぐ
            Payload[0] = 0xFF;

            // その他
            Payload[1] = 0x00;
            Payload[2] = 0x00;
            Payload[3] = 0x00;
            Payload[4] = 0x00;
            Payload[5] = 0x00;
            Payload[6] = 0x00;
            Payload[7] = 0x00;
            Payload[8] = 0x00;
            Payload[9] = 0x00;
            Payload[10] = 0x00;
            Payload[11] = 0x00;
            Payload[12] = 0x00;

            // The base step and the CRC run only after every payload byte is set.
            base.UpdateBinaryData();
            UpdateCrc24();
        }

        /// <summary>
        /// Payloadの中身からWiFi状態メッセージを適用する
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Any exception is swallowed, and properties assigned before it keep their new values.
            try
            {
                // The cast does not validate. 0xFF gives Stopped, 3 gives Connected (also named
                // EnumeratingDone), and 11 gives a value with no name.
                State = (WiFiStatusEnum)Payload[0];

                Ip1 = Payload[1];
                Ip2 = Payload[2];
                Ip3 = Payload[3];
                Ip4 = Payload[4];

                // The mask occupies bytes 5 to 8, for example 255, 255, 255, 0 for 255.255.255.0.
                SubnetMask1 = Payload[5];
                SubnetMask2 = Payload[6];
                SubnetMask3 = Payload[7];
                SubnetMask4 = Payload[8];

                // The gateway occupies bytes 9 to 12, and byte 12 is the last index of the 13-byte
                // payload.
                Gateway1 = Payload[9];
                Gateway2 = Payload[10];
                Gateway3 = Payload[11];
                Gateway4 = Payload[12];
            }
            catch { }
        }

        /// <summary>
        /// 引数msgのPayloadでこのオブジェクトを上書きする
        /// </summary>
        /// <param name="msg">上書きするメッセージ</param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Payloadの長さが間違っていたら処理しない
            if (msg.PayloadLength != WIFI_STATE_MESSAGE_PAYLOAD_LENGTH)
            {
                // A wrong length stops the copy before any property changes.
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }
}
