/*
 * Holds a device's serial-number reply, a fixed 32-byte payload of single-byte characters. A
 * received frame of 47 bytes (12 header + 32 payload + 3 CRC) is copied into this instance's own
 * buffer by OverWriteWith. It is then decoded by UpdateFromBinaryData, which widens each payload
 * byte into one char of SerialNumber.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 端末シリアルナンバー応答メッセージクラス
    /// </summary>
    public class DeviceSerialNumberResponse : AgriBusMessage
    {
        #region Constant Value

        /// <summary>
        /// メッセージのみのペイロードサイズ
        /// </summary>
        public const ushort DEVICE_SERIAL_NUMBER_MESSAGE_PAYLOAD_LENGTH = 32;

        /// <summary>
        /// DeviceSerialNumberMessageファイルサイズ(うち、シリアルナンバー：32)
        /// </summary>
        public const int DEVICE_SERIAL_NUMBER_MESSAGE_BINARY_SIZE = 47;

        /// <summary>
        /// シリアルナンバーのサイズ
        /// </summary>
        private const int SERIAL_NUMBER_LENGTH = 32;

        #endregion

        #region Property

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public char[] SerialNumber { get; set; } = new char[SERIAL_NUMBER_LENGTH];

        #endregion

        #region constructor

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public DeviceSerialNumberResponse() : base(DEVICE_SERIAL_NUMBER_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dstAddress">宛先アドレス</param>
        /// <param name="srcAddress">送信元アドレス</param>
        public DeviceSerialNumberResponse(AddressEnum dstAddress, AddressEnum srcAddress)
            : base(DEVICE_SERIAL_NUMBER_MESSAGE_PAYLOAD_LENGTH, MsgTypeEnum.DeviceSerialNumber, MsgFuncEnum.Response, dstAddress, srcAddress)
        {
        }

        #endregion

        #region public

        /// <summary>
        /// 現在のデータをストリームデータに変換する。
        /// </summary>
        public override void UpdateBinaryData()
        {
            // Only the header and CRC are rebuilt; the payload bytes already in BinaryData are
            // sent as they are.
            base.UpdateBinaryData();

            // Calculate CRC
            UpdateCrc24();
        }

        /// <summary>
        /// メッセージデータから各クラスメンバ属性値を更新する。
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            // Header fields are decoded before the 32 serial-number bytes.
            base.UpdateFromBinaryData();

            // A short or null buffer stops the copy at the failing index, and the exception is
            // swallowed.
            try
            {
                // Set SerialNumber
                for (int i = 0; i < SERIAL_NUMBER_LENGTH; i++)
                {
                    // Each byte becomes the char with the same code (0–255). Unused positions, for
                    // example zero bytes, stay as '\0' in the array.
                    SerialNumber[i] = (char)BinaryData[AgriBusMessage.HEADER_SIZE + i];
                }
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
            // Only a 32-byte payload is accepted.
            if (msg.PayloadLength != DEVICE_SERIAL_NUMBER_MESSAGE_PAYLOAD_LENGTH)
            {
                // 論理的には起こってはいけないので特に現地での引っ掛けはしない。
                throw new ArgumentException();
            }

            // ヘッダー部とペイロード部はバイナリデータのコピー
            for (int i = 0; i < DEVICE_SERIAL_NUMBER_MESSAGE_BINARY_SIZE; i++)
            {
                // Copies 47 bytes into the buffer the constructor sized at 47. msg.BinaryData must
                // be at least that long.
                BinaryData[i] = msg.BinaryData[i];
            }

            // Re-decodes the header and SerialNumber from the copied frame.
            UpdateFromBinaryData();
        }
        #endregion
    }
}
