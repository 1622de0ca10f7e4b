/*
 * Builds and parses the 64-byte Wi-Fi settings command that the app sends to the Wi-Fi node. Bytes
 * 0 to 31 hold the SSID. Bytes 32 to 63 hold either the password text or a 32-byte key derived
 * from the SSID and password. The full constructor stores the values and serializes at once
 * through UpdateBinaryData. OverWriteWith checks the payload length, copies through the base class
 * and then rebuilds SSID and Password from the bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace Aid.Messages.AgriBus
{
    /// <summary>
    /// WiFi設定コマンドメッセージのクラス
    /// </summary>
    public class WiFiConfigsMessage : AgriBusMessage
    {
        /// <summary>
        /// WiFi設定メッセージ用のペイロードの長さ(byte)
        /// </summary>
        private const int WIFI_SET_MESSAGE_PAYLOAD_LENGTH = 64;

        /// <summary>
        /// SSIDの最大文字数[byte(文字)]
        /// </summary>
        private const int SSID_LENGTH = 32;

        /// <summary>
        /// PSK(Password)の最大文字数[byte(文字)]
        /// </summary>
        private const int PSK_LENGTH = 32;

        /// <summary>
        /// SSID(どのルータに接続するか) [string]
        /// </summary>
        public string SSID { get; private set; } = "";

        /// <summary>
        /// パスワードもしくはPSK(Pre Shared Key)かは_enablePskで区別する
        /// </summary>
        public string Password { get; private set; } = "";

        /// <summary>
        /// PSKを使うか
        /// </summary>
        private bool _EnablePsk = false;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public WiFiConfigsMessage() : base(WIFI_SET_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        /// <summary>
        /// WiFi設定メッセージを設定するコンストラクタ
        /// </summary>
        /// <param name="ssid">ルータのSSID</param>
        /// <param name="password">ルータのPassword</param>
        /// <param name="enablePsk">PSKを使う場合はtrue、使わなければfalse</param>
        public WiFiConfigsMessage(string ssid, string password, bool enablePsk) :
            base(WIFI_SET_MESSAGE_PAYLOAD_LENGTH, MessageTypeEnum.WiFiConfigs, MessageFunctionEnum.Command, AddressEnum.WiFi, AddressEnum.App)
        {
            this.SSID = ssid;
            this.Password = password;
            this._EnablePsk = enablePsk;

            // Serializing here keeps Payload in step with the properties, because only this
            // constructor and parsing set them.
            this.UpdateBinaryData();
        }

        /// <summary>
        /// WiFi設定メッセージをPayloadに格納
        /// </summary>
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            // ルータのSSID(32byte)
            var ssidPayload = Payload.Slice(0, SSID_LENGTH);
            // Each char is cast to a byte, keeping only its low 8 bits. SSIDs longer than 32 chars
            // are cut, and shorter ones are zero-padded to fill the field.
            var ssidChars = SSID.ToCharArray();
            for (int i = 0; i < SSID_LENGTH; i++)
            {
                if (i < ssidChars.Length)
                {
                    ssidPayload[i] = (byte)ssidChars[i];
                }
                else
                {
                    ssidPayload[i] = 0;
                }
            }

            // パスワードもしくはPSK(Pre Shared Key)(32byte)
            var passwordPayload = Payload.Slice(SSID_LENGTH, PSK_LENGTH);
            if (_EnablePsk == true)
            {
                // The key comes from PBKDF2 with HMAC-SHA1 over the password, salted with the
                // ASCII SSID, 4096 rounds and 32 bytes long. This is the WPA passphrase-to-PSK
                // scheme, so the key fills the field exactly.
                var psk = CreatePSK(SSID, Password);    // 32byteになっている
                for (int i = 0; i < PSK_LENGTH; i++)
                {
                    passwordPayload[i] = psk[i];
                }
            }
            else
            {
                // UTF-8 text longer than 32 bytes is cut at byte 32, possibly in the middle of a
                // character, and gets no terminator. A shorter password gets one zero byte after
                // its last byte: 8 bytes fill payload bytes 32 to 39, and byte 40 becomes 0. An
                // empty password writes nothing into the field.
                var passwordBytes = Encoding.UTF8.GetBytes(Password);
                for (int i = 0; i < passwordBytes.Length && i < PSK_LENGTH; i++)
                {
                    passwordPayload[i] = passwordBytes[i];
                    if (i == passwordBytes.Length - 1 && i + 1 < PSK_LENGTH)
                    {
                        passwordPayload[i+1] = 0;
                    }
                }
            }

            // The CRC is recomputed after both fields are written.
            UpdateCrc24();
        }

        /// <summary>
        /// Payloadの中身からWiFi設定メッセージを適用する
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                char stringTerminate = (char)0;

                // ルータのSSID(32byte)
                var ssidPayload = Payload.Slice(0, SSID_LENGTH);
                // Whitespace is trimmed first, then NUL characters at both ends, which removes
                // zero padding that directly follows the text.
                SSID = Encoding.ASCII.GetString(ssidPayload).Trim().Trim(stringTerminate);

                // パスワードもしくはPSK(Pre Shared Key)(32byte)
                var passwordPayload = Payload.Slice(SSID_LENGTH, PSK_LENGTH);
                // The second field is decoded as ASCII whether it held text or a derived key, and
                // _EnablePsk is not restored from the bytes.
                Password = Encoding.ASCII.GetString(passwordPayload).Trim().Trim(stringTerminate);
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
            if (msg.PayloadLength != WIFI_SET_MESSAGE_PAYLOAD_LENGTH)
            {
                // A wrong length stops the copy before any field changes.
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

        /// <summary>
        /// PSKを生成する
        /// </summary>
        /// <param name="ssid">SSID</param>
        /// <param name="password">PSK（ユーザーが入力したパスワード）</param>
        /// <returns></returns>
        private byte[] CreatePSK(string ssid, string password)
        {
            using (var rfc2898 = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(ssid), 4096, HashAlgorithmName.SHA1))
            {
                return rfc2898.GetBytes(PSK_LENGTH);
            }
        }
    }
}
