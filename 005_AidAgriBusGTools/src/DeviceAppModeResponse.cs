/*
 * Holds a device's reply to the application-mode request. The first payload byte is the mode,
 * where 1 means bootloader, out of an 8-byte payload. The service keeps such a reply, and
 * IsInBootloaderMode lets callers choose an update path from it. OverWriteWith copies a received
 * frame of fixed size 23 (12 header + 8 payload + 3 CRC) into this instance's own buffer and
 * decodes it.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 端末アプリケーションモード応答メッセージクラス
    /// </summary>
    public class DeviceAppModeResponse : AgriBusMessage
    {
        /// <summary>
        /// アプリケーションモードタイプ
        /// </summary>
        public enum AppModeEnum : int
        {
           /// <summary>
           /// Value 0 in the Mode byte.
           /// </summary>
           Firmware = 0,    // ファームウェアモード
           /// <summary>
           /// Value 1 in the Mode byte, which is the only value IsInBootloaderMode treats as true.
           /// </summary>
           Booloader = 1    // ブートローダーモード
        }

        #region Constant Value

        /// <summary>
        /// メッセージのみのペイロードサイズ
        /// </summary>
        public const ushort DEVICE_APP_MODE_MESSAGE_PAYLOAD_LENGTH = 8;

        /// <summary>
        /// DeviceAppModeMessageファイルサイズ(うち、Mode：1)
        /// </summary>
        public const int DEVICE_APP_MODE_MESSAGE_BINARY_SIZE = 23;

        #endregion

        #region Property

        /// <summary>
        /// アプリケーションモード
        /// </summary>
        public byte Mode { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public DeviceAppModeResponse() : base(DEVICE_APP_MODE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dstAddress">宛先アドレス</param>
        /// <param name="srcAddress">送信元アドレス</param>
        public DeviceAppModeResponse(AddressEnum dstAddress, AddressEnum srcAddress) 
            : base(DEVICE_APP_MODE_MESSAGE_PAYLOAD_LENGTH, MsgTypeEnum.DeviceAppMode, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        #endregion

        #region public

        /// <summary>
        /// 現在のデータをバイナリ―データに変換する。
        /// </summary>
        public override void UpdateBinaryData()
        {
            // ペイロードをゼロクリア
            BinaryData[0 + 12] = 0;
            // All 8 payload bytes (indexes 12–19) are cleared to zero before the header and CRC
            // are built, so the CRC covers a zero payload.
            BinaryData[1 + 12] = 0;
            BinaryData[2 + 12] = 0;
            BinaryData[3 + 12] = 0;
            BinaryData[4 + 12] = 0;
            BinaryData[5 + 12] = 0;
            BinaryData[6 + 12] = 0;
            BinaryData[7 + 12] = 0;

            // Writes the header and timer stamp. The CRC follows, because it covers both of them.
            base.UpdateBinaryData();

            // Calculate CRC
            UpdateCrc24();
        }

        /// <summary>
        /// メッセージデータから各クラスメンバ属性値を更新する。
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            // The header is decoded first; the mode is then read from the first payload byte.
            base.UpdateFromBinaryData();

            // A null or too-short buffer leaves Mode unchanged instead of throwing.
            try
            {
                // Set Mode 
                Mode = BinaryData[HEADER_SIZE];
            }
            catch
            {
            }
        }

        /// <summary>
        /// 別のクラスメンバの値で自分自身のクラスメンバの値を上書きする。
        /// </summary>
        /// <param name="msg"></param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only frames with exactly an 8-byte payload are accepted.
            if (msg.PayloadLength != DEVICE_APP_MODE_MESSAGE_PAYLOAD_LENGTH)
            {
                // 論理的には起こってはいけないので特に現地での引っ掛けはしない。
                throw new ArgumentException();
            }

            // ヘッダー部とペイロード部はバイナリデータのコピー
            for (int i = 0; i < DEVICE_APP_MODE_MESSAGE_BINARY_SIZE; i++)
            {
                // Copies 23 bytes into the buffer allocated by the constructor, which is already
                // 23 long. msg.BinaryData must hold at least 23 bytes.
                BinaryData[i] = msg.BinaryData[i];
            }

            // Decodes the header and Mode from the copied bytes.
            UpdateFromBinaryData();
        }

        /// <summary>
        /// ブートローダモードかどうかを返す
        /// </summary>
        /// <returns>true = ブートローダモード</returns>
        public bool IsInBootloaderMode()
        {
            // Any Mode other than 1, including unknown values, counts as not bootloader.
            if (Mode == (byte)AppModeEnum.Booloader)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
