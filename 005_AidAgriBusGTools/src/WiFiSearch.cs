/*
 * Asks the WiFi module to scan for access points. GetSsid builds an empty-payload WiFiSearch
 * request addressed from the app to the WiFi module, finalizes it, and passes it to the service's
 * send-with-response call. The scan result comes back as a WiFiSearch response, which
 * WiFiSearchResponse parses; GetSsid itself returns nothing.
 */
using static Aid.AgriBusConnect.AgriBusMessage;
using Aid.AgriBusConnect;


namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> WiFi情報取得クラスです。
    /// </summary>
    //------------------------------------------------------------------------
    public class WiFiSearch
    {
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


        //---------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> WiFi情報取得クラスのインスタンスを生成します。
        /// </summary>
        /// <param name="GToolsService"><b>[I/-]</b> 本アプリケーションのサービスを指定します。</param>
        //---------------------------------------------------------------------
        public WiFiSearch(AgriBusGToolsApplication GToolsApplication, AgriBusGToolsService GToolsService)
        {
            this.GToolsApplication = GToolsApplication;

            this.GToolsService = GToolsService;
        }


        #region メソッド
        //------------------------------------------------------------------------
        public void GetSsid()
        {
            // A payload size of 0 makes this a bare request with no data.
            AgriBusMessage message = new AgriBusMessage(0, MsgTypeEnum.WiFiSearch, MsgFuncEnum.Request,
                            AddressEnum.WiFi, AddressEnum.APP);

            // The binary form and then the CRC must be updated before sending, in this order, so
            // the CRC covers the final bytes.
            message.UpdateBinaryData();
            message.UpdateCrc24();

            // The reply arrives through the service, not as a return value from this method.
            GToolsService.SendMessageWithResponse(message, 1000, 1);
        }

        #endregion
    }
}
