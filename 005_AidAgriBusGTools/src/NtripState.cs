/*
 * Requests the current NTRIP state by sending a payload-less NtripState request from APP to the
 * Ntrip node. The reply is handled by the service's response mechanism, not returned here.
 */
using Android.OS;
using AgriBusConnectCommons;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// NTRIP状態関連クラス
    /// </summary>
    public class NtripState
    {
        #region COnstructor

        public NtripState(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)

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
        /// NTRIP状態要求
        /// </summary>
        public void GetNtripState()
        {
            // Payload 0: a 15-byte frame of header and CRC only.
            AgriBusMessage msg = new AgriBusMessage(
                0,
                MsgTypeEnum.NtripState,
                MsgFuncEnum.Request,
                AddressEnum.Ntrip,
                AddressEnum.APP);

            msg.UpdateBinaryData();
            msg.UpdateCrc24();
            // The header is built before the CRC over it, and then the frame is sent and the
            // service waits for a response.
            GToolsService.SendMessageWithResponse(msg);// タイムアウト1秒
        }

        #endregion
    }
}
