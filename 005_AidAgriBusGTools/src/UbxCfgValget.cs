/*
 * Sends one configuration read request to the GNSS1 receiver through the service. Request builds a
 * 16-byte UBX frame carrying one 32-bit key, places it in an AgriBus serial-data command message,
 * finalizes the message and sends it. The reply is decoded separately by UbxCfgValgetMessage,
 * which defines the same two key constants.
 */
using Android.Provider;
using Aid.AgriBusConnect;

using static Aid.AgriBusConnect.AgriBusMessage;

namespace Aid.AgriBusGTools
{
    public class UbxCfgValget
    {
        //---------------
        // プロパティ
        //---------------
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> アプリケーションを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> アプリケーションを指定／取得します。</value>
        //------------------------------------------------------------------------
        private AgriBusGToolsApplication GToolsApplication { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> サービスを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> サービスを指定／取得します。</value>
        //------------------------------------------------------------------------
        private AgriBusGToolsService GToolsService { get; set; }

        //---------------
        // 定足数宣言
        //---------------
        // キー値は、セットアップマニュアルで確認可能
        public const uint CFG_TMODE_MODE_KEY = 0x20030001;
        /// <summary>
        /// Only these two keys are decoded by UbxCfgValgetMessage; values for other requested keys
        /// are skipped when the reply is parsed.
        /// </summary>
        public const uint CFG_TMODE_FIXED_POS_ACC_KEY = 0x4003000F;

        //---------------
        // コンストラクタ
        //---------------
        //---------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> UBX設定取得クラスのインスタンスを生成します。
        /// </summary>
        /// <param name="GToolsService"><b>[I/-]</b> 本アプリケーションのサービスを指定します。</param>
        //---------------------------------------------------------------------
        public UbxCfgValget(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;

            this.GToolsService = GToolsService;
        }

        //---------------
        // メソッド
        //---------------
        public void Request(uint key)
        {
            #region ベース局状態確認
            // The payload size 16 matches the bytes 0 to 15 written below.
            AgriBusMessage agriBusMessage = new AgriBusMessage(16, MsgTypeEnum.SerialData, MsgFuncEnum.Command, AddressEnum.GNSS1, AddressEnum.APP);
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 0] = 0xB5;// "UBX en 6.7
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 1] = 0x62;// "UBX en 6.7
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 2] = 0x06;// "UBX en 6.7
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 3] = 0x8B;// "UBX en 6.7
            // 0x08, 0x00 at bytes 4 and 5 is little-endian 8, the count of bytes 6 to 13 that come
            // before the checksum.
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 4] = 0x08;
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 5] = 0x00;
            // Bytes 6 to 9 are zero. These are the positions the reply parser reads as version,
            // layer and position.
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 6] = 0x00;
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 7] = 0x00;
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 8] = 0x00;
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 9] = 0x00;
            // The key is written little-endian. Example: 0x4003000F becomes 0F 00 03 40.
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 10] = (byte)((key >> 0) & 0xFF);
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 11] = (byte)((key >> 8) & 0xFF);
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 12] = (byte)((key >> 16) & 0xFF);
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 13] = (byte)((key >> 24) & 0xFF);
            byte CK_A = 0;
            byte CK_B = 0;
            // Both sums run over bytes 2 to 13 (12 bytes), leaving out the first two bytes, and
            // byte casts wrap modulo 256. Example: byte 2 = 0x06 makes CK_A 0x06 and CK_B 0x06
            // after the first step.
            for (int i = 2; i < 2 + 12; i++)
            {
                CK_A = (byte)(CK_A + agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + i]);
                CK_B = (byte)(CK_B + CK_A);

            }
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 14] = CK_A;// "UBX en 6.7
            agriBusMessage.BinaryData[AGRIBUS_HEADER_PAYLOAD_OFFSET + 15] = CK_B;// "UBX en 6.7

            // The UBX bytes must be complete before UpdateBinaryData and then UpdateCrc24 run, so
            // the CRC is computed over the finished message.
            agriBusMessage.UpdateBinaryData();
            agriBusMessage.UpdateCrc24();

            GToolsService.SendMessage(agriBusMessage);

            #endregion
        }

    }
}
