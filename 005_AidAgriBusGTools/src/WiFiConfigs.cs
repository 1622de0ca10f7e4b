using AgriBusConnectCommons;
using Aid.Utility;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// WiFi接続設定関連クラス
    /// </summary>
    public class WiFiConfigs
    {
        #region Private Constants

        /// <summary>
        /// SSIDの文字列長
        /// </summary>
        private const int SSID_LENGTH = 32;

        /// <summary>
        /// PSKの文字列長
        /// </summary>
        private const int PSK_LENGTH = 32;

        #endregion

        #region Private Properties

        /// <summary>
        /// GToolsApplication
        /// </summary>        
        private AgriBusGToolsApplication GToolsApplication { get; set; }

        /// <summary>
        /// GToolsService
        /// </summary>
        private AgriBusGToolsService GToolsService { get; set; }

        #endregion

        #region public method

        #region Constructor

        public WiFiConfigs(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        #endregion

        /// <summary>
        /// WiFi接続設定要求
        /// </summary>
        public void GetWiFiConfigs()
        {
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.WiFiConfigs,
                MsgFuncEnum.Request,
                AddressEnum.WiFi,
                AddressEnum.APP);

            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }

        /// <summary>
        /// WiFi接続設定をセットする
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="password"></param>
        /// <returns>true = 処理終了、false = コマンド応答エラー</returns>
        public bool SetWiFiConfigs(CancellationTokenSource tokenSource, string ssid, string password)
        {
            // コマンドメッセージ送信
            AgriBusMessage msg = new AgriBusMessage(
                SSID_LENGTH + PSK_LENGTH,
                MsgTypeEnum.WiFiConfigs,
                MsgFuncEnum.Command,
                AddressEnum.WiFi,
                AddressEnum.APP);

            // SSID bytes go to offsets 12 to 43, zero-padded; longer SSIDs are cut to 32 and chars
            // are narrowed to their low byte.
            char[] ssidArray = ssid.ToCharArray();
            for (int i = 0; i < SSID_LENGTH; i++)
            {
                if (i < ssidArray.Length)
                {
                    msg.BinaryData[12 + i] = (byte)ssidArray[i];
                }
                else
                {
                    msg.BinaryData[12 + i] = 0x00;// ゼロクリア
                }
            }

            // The key is derived here rather than sending the passphrase; PSK bytes occupy offsets
            // 44 to 75.
            byte[] psk = CreatePSK(ssid, password);
            for (int i = 0; i < PSK_LENGTH; i++)
            {
                msg.BinaryData[12 + SSID_LENGTH + i] = psk[i];
            }
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            if (!GToolsService.SendMessageWithAck(tokenSource, msg))// タイムアウト2秒、確認まで
            {
                return false;
            }

            // Wi-Fi is switched on only after the settings are acknowledged.
            OnOff onoff = new OnOff(GToolsApplication, GToolsService);
            if (!onoff.SetOnOff(tokenSource, AddressEnum.WiFi, 0x01))// ON
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// PSKを作成する
        /// </summary>
        /// <param name="ssid">SSID</param>
        /// <param name="password">パスフレーズ</param>
        /// <returns>PSK</returns>
        private byte[] CreatePSK(string ssid, string password)
        {
            // WPA-style PSK derivation: PBKDF2-HMAC-SHA1 with the ASCII SSID as salt, 4096
            // iterations and a 32-byte output. Non-ASCII SSID characters become '?' in the salt.
            // The static call takes a salt of any length, so a network name under eight characters works too.
            return Rfc2898DeriveBytes.Pbkdf2(password, Encoding.ASCII.GetBytes(ssid), 4096, HashAlgorithmName.SHA1, PSK_LENGTH);
        }

        #endregion
    }
}
