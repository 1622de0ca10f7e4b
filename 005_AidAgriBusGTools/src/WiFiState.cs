/*
 * Requests the Wi-Fi state by sending a payload-less WiFiState request from APP to the WiFi node.
 * The reply is left to the service's response handling.
 */
using Android.OS;
using AgriBusConnectCommons;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// WiFi状態関連クラス
    /// </summary>
    public class WiFiState
    {
        #region COnstructor

        public WiFiState(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)

        {
            this.GToolsApplication = GToolsApplication;
            this.GToolsService = GToolsService;
        }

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

        /// <summary>
        /// WiFi状態要求
        /// </summary>
        public void GetWiFiState()
        {
            // Payload 0 gives a 15-byte frame of header plus CRC.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.WiFiState,
                MsgFuncEnum.Request,
                AddressEnum.WiFi,
                AddressEnum.APP);

            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // The header is built before the CRC that covers it, and then the request is handed to
            // the service, which waits for a response.
            GToolsService.SendMessageWithResponse(msg);
        }

        #endregion
    }
}
