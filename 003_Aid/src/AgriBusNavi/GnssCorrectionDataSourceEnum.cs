namespace Aid.AgriBusNavi
{
    /// <summary>
    /// GNSS補正データの供給元を示す。
    /// </summary>
    public enum GnssCorrectionDataSourceEnum : int
    {
        /// <summary>
        /// 補正システム指定無し
        /// </summary>
        None,
        /// <summary>
        /// AgriBusNaviアプリから補正データを供給する
        /// </summary>
        FromNaviApp,
        /// <summary>
        /// 装置Dev2向きの補正データ処理機能を呼出す
        /// </summary>
        LoWAOnDevice,
        /// <summary>
        /// 装置Dev2向きのTCP-RAW対応の補正データ処理機能を呼出す
        /// </summary>
        TcpRawOnDeveice,
        /// <summary>
        /// 装置Dev2向きのNtrip-V1対応の補正データ処理機能を呼出す
        /// </summary>
        NtripV1OnDevice,
        /// <summary>
        /// 装置Dev2向きのNtrip-V2対応の補正データ処理機能を呼出す
        /// </summary>
        NtripV2OnDevice,
        /// <summary>
        /// 装置Dev2向きの独自通信仕様対応機器と通信する補正データ処理機能を呼出す
        /// </summary>
        CasterOnDevice,
        /// <summary>
        /// 装置Dev2向きのホクレンRTK対応の補正データ処理機能を呼出す
        /// </summary>
        HokurenOnDevice,
        /// <summary>
        /// AgriBus-NaviアプリのTCP-RAW対応の補正データ処理機能を呼出す
        /// </summary>
        TcpRawOnNaviApp = 13,
        /// <summary>
        /// AgriBus-NaviアプリのNtrip-V1対応の補正データ処理機能を呼出す
        /// </summary>
        NtripV1OnNaviApp = 14,
        /// <summary>
        /// AgriBus-NaviアプリのNtrip-V2対応の補正データ処理機能を呼出す
        /// </summary>
        NtripV2OnNaviApp = 15,
        /// <summary>
        /// AgriBus-Naviアプリの独自通信仕様対応機器と通信する補正データ処理機能を呼出す
        /// </summary>
        CasterOnNaviApp = 16,
        /// <summary>
        /// AgriBus-NaviアプリのホクレンRTK対応の補正データ処理機能を呼出す
        /// </summary>
        HokurenOnNaviApp = 17,
    }
}
