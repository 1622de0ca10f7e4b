/*
 * Asks a device node for its current application mode. It sends a payload-less DeviceAppMode
 * request from APP to the given address through the service, which waits for the response.
 */
using AgriBusConnectCommons;
using Aid.Utility;
using System.Timers;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 端末アプリケーションモード関連クラス
    /// </summary>
    public class DeviceAppMode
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

        public DeviceAppMode(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

        #endregion

        /// <summary>
        /// 端末アプリケーションモード要求
        /// </summary>
        /// <param name="address">対象アドレス</param>
        public void GetAppMode(AddressEnum address)
        {
            // A payload length of 0 gives a 15-byte frame: header plus CRC only.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.DeviceAppMode,
                MsgFuncEnum.Request,
                address,
                AddressEnum.APP);

            // The header must be written before the CRC, because the CRC is computed over the
            // header bytes.
            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // The reply is not returned here. This method only sends the request and hands it to
            // the service for the response wait.
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }
    }
}
