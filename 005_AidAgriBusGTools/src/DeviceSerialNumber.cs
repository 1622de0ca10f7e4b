/*
 * Asks a device node for its serial number. It sends a payload-less DeviceSerialNumber request
 * from APP to the given address and leaves the reply to the service's response handling.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System.Timers;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 端末シリアルナンバー関連クラス
    /// </summary>
    public class DeviceSerialNumber
    {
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

        #region Constructor

        public DeviceSerialNumber(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        #endregion

        /// <summary>
        /// 端末シリアルナンバー要求
        /// </summary>
        /// <param name="address">対象アドレス</param>
        public void GetSerialNumber(AddressEnum address)
        {
            // Payload 0: header plus CRC only, 15 bytes.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.DeviceSerialNumber,
                MsgFuncEnum.Request,
                address,
                AddressEnum.APP);

            // Header first, then the CRC over it. Reversing the order would send a CRC that does
            // not match the header.
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // This method only sends the request; the answer is not returned here.
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }
    }
}
