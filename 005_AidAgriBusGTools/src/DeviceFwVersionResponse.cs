/*
 * Builds and parses the device's firmware-version response, an AgriBus frame whose eight payload
 * bytes from BinaryData[12] hold the firmware version and then the bootloader version. Each
 * version is stored as major, minor, build and revision. UpdateBinaryData writes the properties
 * into the buffer, lets the base class write its common fields and then computes the CRC24.
 * UpdateFromBinaryData reads the same offsets back, and OverWriteWith copies a received message's
 * bytes in before re-parsing them. IsInBootloaderMode inspects the parsed firmware bytes.
 */
using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Device制御の、Device FW Versionの応答メッセージを実装します。
    /// </summary>
    public class DeviceFwVersionResponse : AgriBusMessage
    {
        /// <summary>
        /// DeviceFWバージョンメッセージのペイロードのバイト数。
        /// </summary>
        public const UInt16 DEVICE_FW_VERSION_MESSAGE_PAYLOAD_LENGTH = 8;

        /// <summary>
        /// DeviceFWバージョンメッセージのサイズ。
        /// </summary>
        public const int DEVICE_FW_VERSION_MESSAGE_BINARY_SIZE = HEAD_BYTES + DEVICE_FW_VERSION_MESSAGE_PAYLOAD_LENGTH + CHECKSUM_BYTES;


        //====================
        /// <summary>
        /// FWのメジャーバージョン番号
        /// </summary>
        public byte FwVerMajor { get; set; }

        /// <summary>
		/// FWのマイナーバージョン番号
        /// </summary>
        public byte FwVerMinor { get; set; }

        /// <summary>
        /// FWのビルドバージョン番号
        /// </summary>
        public byte FwVerBuild { get; set; }

        /// <summary>
        /// FWのリビジョン
        /// </summary>
        public byte FwVerRevision { get; set; }

        /// <summary>
        /// ブートローダのメジャーバージョン番号
        /// </summary>
        public byte BootVerMajor { get; set; }

        /// <summary>
        /// ブートローダのマイナーバージョン番号
        /// </summary>
        public byte BootVerMinor { get; set; }

        /// <summary>
        /// ブートローダのビルドバージョン番号
        /// </summary>
        public byte BootVerBuild { get; set; }

        /// <summary>
        /// ブートローダのリビジョン
        /// </summary>
        public byte BootVerRevision { get; set; }


        //====================
        /// <summary>
        /// コンストラクタ
        /// </summary>    
        public DeviceFwVersionResponse() : base(DEVICE_FW_VERSION_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        //====================
        /// <summary>
        /// コンストラクタ
        /// CRCは初期設定で有りません。
        /// </summary>
        /// <param name="dstAddress">メッセージの送信先。</param>
        /// <param name="srcAddress">メッセージの送信元。</param>
        public DeviceFwVersionResponse(AddressEnum dstAddress, AddressEnum srcAddress) :
            base
            (
            DEVICE_FW_VERSION_MESSAGE_PAYLOAD_LENGTH,
            MsgTypeEnum.DeviceFwVersion,
            MsgFuncEnum.Response,
            dstAddress,
            srcAddress
            )
        {
        }


        //====================
        /// <summary>
        /// このインスタンスのフィールドから　
        /// 設定すべきバイナリデータを更新します。
        /// </summary>
        public override void UpdateBinaryData()
        {
            // The eight payload bytes are written from the version properties.
            // The CRC is then computed over those bytes.
            BinaryData[12] = FwVerMajor;
            BinaryData[13] = FwVerMinor;
            BinaryData[14] = FwVerBuild;
            BinaryData[15] = FwVerRevision;
            // Bytes 16 to 19 carry the bootloader version in the same major, minor, build,
            // revision order as the firmware bytes 12 to 15.
            BinaryData[16] = BootVerMajor;
            BinaryData[17] = BootVerMinor;
            BinaryData[18] = BootVerBuild;
            BinaryData[19] = BootVerRevision;

            // ベースクラスの共通データを設定
            base.UpdateBinaryData();

            // 送信対象のバイナリを更新した場合はCRCの計算を行う
            UpdateCrc24();
        }

        /// <summary>
        /// バイナリ配列から　このインスタンスの
        /// フィールドを更新します。
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            // 基礎フィールドをバイナリ配列から更新する
            base.UpdateFromBinaryData();

            // Any exception while reading is swallowed; properties read before the failure keep
            // their new values and the rest keep their old ones.
            try
            {
                // DeviceFwVersionResponse固有のフィールドを更新
                FwVerMajor = BinaryData[12];
                FwVerMinor = BinaryData[13];
                FwVerBuild = BinaryData[14];
                FwVerRevision = BinaryData[15];
                BootVerMajor = BinaryData[16];
                BootVerMinor = BinaryData[17];
                BootVerBuild = BinaryData[18];
                BootVerRevision = BinaryData[19];
            }
            catch
            {
                // 何もしない
            }
        }

        /// <summary>
        /// メッセージから自分へ情報のコピー。
        /// </summary>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only a payload length of exactly 8 is accepted; any other length throws
            // ArgumentException before anything is copied.
            if (msg.PayloadLength != DeviceFwVersionResponse.DEVICE_FW_VERSION_MESSAGE_PAYLOAD_LENGTH)
                throw new ArgumentException();

            // The whole frame, header, eight payload bytes and checksum, is copied so that
            // UpdateFromBinaryData parses exactly the bytes the source held.
            for (int i = 0; i < DeviceFwVersionResponse.DEVICE_FW_VERSION_MESSAGE_BINARY_SIZE; ++i)
                BinaryData[i] = msg.BinaryData[i];

            UpdateFromBinaryData();
        }

        //====================
        /// <summary>
        /// 対象DeviceがBootloaderモードか判定します。
        /// </summary>
        public bool IsInBootloaderMode()
        {
            if (FwVerMajor == (byte)'B')
            {
                if (FwVerMinor == (byte)'B')
                {
                    if (FwVerBuild == (byte)'B')
                    {
                        if (FwVerRevision == (byte)'B')
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
