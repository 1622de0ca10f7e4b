/*
 * Reads and writes the NTRIP connection settings. GetNtripConfigs sends a payload-less request to
 * the Ntrip node. SetNtripConfigs packs host, port, mount point, user name and password into
 * fixed-width, zero-padded fields of a 168-byte command payload. After the device acknowledges, it
 * sends a separate on/off command through OnOff to switch NTRIP on. Both steps must succeed for a
 * true result.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System.Threading;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// NTRIP接続設定関連クラス
    /// </summary>
    public class NtripConfigs
    {
        #region Private Constants

        /// <summary>
        /// ホスト名の文字列長
        /// </summary>
        private const int HOST_NAME_LENGTH = 80;// 79文字 + 終端NULL文字

        /// <summary>
        /// マウントポイント名の文字列長
        /// </summary>
        private const int MNTPNT_NAME_LENGTH = 40;// 39文字 + 終端NULL文字

        /// <summary>
        /// ユーザ名の文字列長
        /// </summary>
        private const int USER_NAME_LENGTH = 20;// 19文字 + 終端NULL文字

        /// <summary>
        /// パスワードの文字列長
        /// </summary>
        private const int PASSWORD_LENGTH = 20;// 19文字 + 終端NULL文字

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

        #region Public Metjod

        public NtripConfigs(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        /// <summary>
        /// NTRIP接続設定要求
        /// </summary>
        public void GetNtripConfigs()
        {
            // A payload length of 0 gives a 15-byte request to the Ntrip node.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.NtripConfigs,
                MsgFuncEnum.Request,
                AddressEnum.Ntrip,
                AddressEnum.APP);

            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }

        /// <summary>
        /// NTRIP接続設定をセットする
        /// </summary>
        /// <param name="host">ホスト名</param>
        /// <param name="port">ポート番号</param>
        /// <param name="mntpnt">マウントポイント名</param>
        /// <param name="username">ユーザ名</param>
        /// <param name="password">パスワード</param>
        /// <returns>true = 処理終了、false = コマンド応答エラー</returns>
        public bool SetNtripConfigs(CancellationTokenSource tokenSource, char[] host, ushort port, char[] mntpnt, char[] username, char[] password)
        {
            // コマンドメッセージ送信
            AgriBusMessage msg = new AgriBusMessage(
                HOST_NAME_LENGTH + MNTPNT_NAME_LENGTH + USER_NAME_LENGTH + PASSWORD_LENGTH + 8,
                MsgTypeEnum.NtripConfigs,
                MsgFuncEnum.Command,
                AddressEnum.Ntrip,
                AddressEnum.APP);

            // Six leading payload bytes (indexes 12–17) are zero. The first of them is the setting
            // format, where 0 is the host/mount-point form per the existing note. These six bytes
            // plus the 2-byte port make up the 8 in the payload length, 80+40+20+20+8 = 168.
            msg.BinaryData[12] = 0;// 設定様式 = Host/Mntpnt形式
            msg.BinaryData[13] = 0;
            msg.BinaryData[14] = 0;
            msg.BinaryData[15] = 0;
            msg.BinaryData[16] = 0;
            msg.BinaryData[17] = 0;
            // Host occupies indexes 18–97 (80 bytes). Each char is cast to a byte, so only its low
            // 8 bits are kept. Characters past 80 are dropped, and shorter input is padded with
            // zeros.
            for (int i = 0; i < HOST_NAME_LENGTH; i++)
            {
                if (i < host.Length)
                {
                    msg.BinaryData[18 + i] = (byte)host[i];
                }
                else
                {
                    msg.BinaryData[18 + i] = 0x00;// ゼロクリア
                }
            }
            // Port goes little-endian at indexes 98–99. For example, port 2101 (0x0835) is stored
            // as 0x35, 0x08.
            msg.BinaryData[98] = (byte)(port & 0xFF);
            msg.BinaryData[99] = (byte)((port >> 8) & 0xFF);
            // Mount point fills indexes 100–139 (40 bytes), with the same truncation and zero
            // padding as the host.
            for (int i = 0; i < MNTPNT_NAME_LENGTH; i++)
            {
                if (i < mntpnt.Length)
                {
                    msg.BinaryData[100 + i] = (byte)mntpnt[i];
                }
                else
                {
                    msg.BinaryData[100 + i] = 0x00;// ゼロクリア
                }
            }
            // User name fills indexes 140–159 (20 bytes).
            for (int i = 0; i < USER_NAME_LENGTH; i++)
            {
                if (i < username.Length)
                {
                    msg.BinaryData[140 + i] = (byte)username[i];
                }
                else
                {
                    msg.BinaryData[140 + i] = 0x00;// ゼロクリア
                }
            }
            // Password fills indexes 160–179 (20 bytes), which ends the payload just before the
            // CRC at 180.
            for (int i = 0; i < PASSWORD_LENGTH; i++)
            {
                if (i < password.Length)
                {
                    msg.BinaryData[160 + i] = (byte)password[i];
                }
                else
                {
                    msg.BinaryData[160 + i] = 0x00;// ゼロクリア
                }
            }
            // The header and then the CRC are built only after every payload field is in place,
            // because the CRC covers them.
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // Without an acknowledgement of the settings, NTRIP is not switched on and false is
            // returned.
            if (!GToolsService.SendMessageWithAck(tokenSource, msg))// タイムアウト2秒、確認まで
            {
                return false;
            }

            // Enables NTRIP with on/off value 1 after the settings are accepted. A failure here
            // also returns false, even though the settings were already acknowledged.
            OnOff onoff = new OnOff(GToolsApplication, GToolsService);
            if (!onoff.SetOnOff(tokenSource, AddressEnum.Ntrip, 0x01))// ON
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
