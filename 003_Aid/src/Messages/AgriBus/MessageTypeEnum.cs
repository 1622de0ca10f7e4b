/*
 * Numeric identifiers for AgriBus message types, grouped by subsystem in decimal blocks. Serial is
 * in the 100s, CAN in the 200s, IMU in the 300s, digital IO in the 400s and analog IO in the 500s.
 * ISO messages run from 1100 to 1400, speed pulse is 2000, firmware runs from 3000 to 3100, and
 * GNSS correction and NTRIP run from 4000 to 4100. Auto drive and steering run from 5000 to 5800,
 * WiFi and LTE from 6000 to 6100, and further blocks sit at 10000, 50000 and 60000 to 62000. Hex
 * literals carry their decimal value in trailing comments, and every value fits in 16 bits.
 */
namespace Aid.Messages.AgriBus
{
    public enum MessageTypeEnum : int
    {
        #region AgriBus Protocol
        ComSetting                      = 0x00,
        #endregion

        #region シリアル・CAN
        SerialSetting                   = 0x64,  // 100
        SerialData                      = 0x65,  // 101

        CanBaudrate                     = 0xC8,  // 200
        CanData                         = 0xC9,  // 201

        /// <summary>
        /// The CAN receive and send settings each have an Off counterpart at the next value:
        /// 202/203 and 204/205.
        /// </summary>
        CanReceiveSetting               = 0xCA,  // 202
        CanReceiveSettingOff            = 0xCB,  // 203
        CanSendSetting                  = 0xCC,  // 204
        CanSendSettingOff               = 0xCD,  // 205
        #endregion

        #region IMU

        ImuData                         = 0x012D,  // 301
        ImuReceiveCycle                 = 0x012E,  // 302
        /// <summary>
        /// ImuDataNew (303) is a separate value from ImuData (301), so a handler keyed on one does
        /// not receive the other.
        /// </summary>
        ImuDataNew                      = 0x012F,  // 303
        #endregion

        #region デジタルIO
        DigitalInSettings               = 0x0190,  // 400
        DigitalInData                   = 0x0191,  // 401

        DigitalOutSetting               = 0x019A,  // 410
        DigitalOutData                  = 0x019B,  // 411
        #endregion

        #region アナログIO
        AnalogData                      = 0x01F5,  // 501
        AnalogReceiveCycle              = 0x01F6,  // 502
        AnalogSendSetting               = 0x01F7,  // 503
        #endregion

        #region ISO
        IsoIMData                       = 0x044C,  // 1100
        IsoIMReceiveCycle               = 0x044D,  // 1101

        IsoSendSetting                  = 0x044E,  // 1102
        IsoSendData                     = 0x044F,  // 1103
        #endregion

        #region ISO WS
        IsoWSData                       = 0x04B0,  // 1200
        IsoWSDataFragment               = 0x04B1,  // 1201
        #endregion

        #region ISO VT
        IsoVTSetting                    = 0x0514,  // 1300
        IsoVTIn                         = 0x0515,  // 1301
        IsoVTOut                        = 0x04B2,  // 1202
        #endregion

        #region ISO TC
        IsoTCSetting                    = 0x0578,  // 1400
        IsoTCIn                         = 0x0579,  // 1401
        IsoTCOut                        = 0x057A,  // 1402
        #endregion

        #region 速度パルス
        SpeedPulseSetting               = 0x07D0,  // 2000
        #endregion

        #region ファームウェアアップデート
        FWUpdate                        = 0x0BB8,  // 3000
        FWUpdateStatus                  = 0x0BB9,  // 3001
        FWUpdateData                    = 0x0BBA,  // 3002
        #endregion

        #region espファームウェアアップデート
        EspUpdateStartFinish            = 0x0C1C,  // 3100
        EspUpdateBinaryTransfer         = 0x0C1D,  // 3101
        #endregion

        #region GNSS補正データサービス設定
        GnssCorrectionServiceStatus     = 0x0FA0,  // 4000
        GnssCorrectionServiceSettings   = 0x0FA1,  // 4001
        #endregion

        #region NTRIPクライアントの稼働状態
        NtripClientStatus               = 0x1004,  // 4100
        #endregion

        #region オートドライブ
        /// <summary>
        /// In the auto-drive block, each status takes the even value and its command the next odd
        /// one (5000/5001, 5002/5003, 5004/5005); the steer switch sits apart at 5010.
        /// </summary>
        AutoDriveSteerStatus                = 0x1388,  // 5000
        AutoDriveSteerCommand               = 0x1389,  // 5001
        AutoDriveSpeedAndDirectionStatus    = 0x138A,  // 5002
        AutoDriveSpeedAndDirectionCommand   = 0x138B,  // 5003
        AutoDriveHitchAndPtoStatus          = 0x138C,  // 5004
        AutoDriveHitchAndPtoCommand         = 0x138D,  // 5005
        AutoDriveSteerSwitch                = 0x1392,  // 5010
        #endregion

        #region HEXAGONステア
        /// <summary>
        /// The vendor steering blocks keep the same status-then-command order, at 5100/5101 and
        /// 5200/5201.
        /// </summary>
        HxgnSteerStatus                     = 0x13EC,  // 5100
        HxgnSteerSettingsCommand            = 0x13ED,  // 5101       
        #endregion

        #region Keyaステア
        KeyaSteerStatus                     = 0x1450,  // 5200
        KeyaSteerSettingsCommand            = 0x1451,  // 5201  
        #endregion
        #region オートステアモーター
        /// <summary>
        /// The motor block adds a third value, 5802, for settings after status and command.
        /// </summary>
        AutoSteerMotorStatus            = 0x16A8,  // 5800
        AutoSteerMotorCommand           = 0x16A9,  // 5801
        AutoSteerMotorSettingsCommand   = 0x16AA,  // 5802  
        #endregion

        #region WiFi関連
        WiFiState                       = 0x1770,  // 6000
        WiFiConfigs                     = 0x1771,  // 6001
        WiFiSearch                      = 0x1772,  // 6002
        #endregion

        #region LTE関連
        ModemStatus                     = 0x17D4,  // 6100
        #endregion

        #region SAR 社内独自仕様コマンド
        /// <summary>
        /// SarInfo and DeviceAuthentication are written in decimal, unlike the hex literals around
        /// them.
        /// </summary>
        SarInfo = 10000,  // 1xxxx

        DeviceAuthentication = 50000,
        #endregion

        #region GPLUS関連コマンド
        /// <summary>
        /// 0xEA60 is 60000, so the GPlus commands span 60000 to 60007.
        /// </summary>
        GPlusDeviceInfo = 0xEA60,
        GPlusAuth = 0xEA61,
        GPlusMode = 0xEA62,
        GPlusStartup = 0xEA63,
        GPlusReset = 0xEA64,
        GPlusFactoryReset = 0xEA65,
        GPlusMountingInfo = 0xEA66,
        GPlusImuConversionMatrix = 0xEA67,
        #endregion

        /// <summary>
        /// 0xEE48 is 61000; device values split into modes in the 61000s and identity values
        /// (serial number, IMEI, IMSI) in the 61100s.
        /// </summary>
        DeviceFwVersion         = 0xEE48,   // 61000
        DeviceAppMode           = 0xEE49,   // 61001
        DeviceRtkMode           = 0xEE4A,   // 61002   // 非推奨:AppModeに含める
        DeviceSurveyIn          = 0xEE4B,   // 61003   // 非推奨:rtkModeに含める

        DeviceSerialNumber      = 0xEEAC,   // 61100
        DeviceImei              = 0xEEAD,   // 61101
        DeviceImsi              = 0xEEAE,   // 61102

        /// <summary>
        /// 0xF2B0 is 62000, the highest value in this enum.
        /// </summary>
        DeviceNmeaOutputSettings   = 0xF2B0,    // 62000

        // Names the settings app uses.
        SERIAL_DATA             = SerialData,
        /// <summary>
        /// The upper-case aliases repeat existing values. A switch may hold only one case label per
        /// value, Enum.ToString or GetName can return either name, and Enum.Parse accepts both.
        /// </summary>
        NXP_UPDATE_STATUS       = FWUpdateStatus,
        /// <summary>
        /// NTRIP_STATUS and NTRIP_SETTINGS resolve to the GNSS correction service values 4000 and
        /// 4001, not to NtripClientStatus at 4100.
        /// </summary>
        NTRIP_STATUS            = GnssCorrectionServiceStatus,
        NTRIP_SETTINGS          = GnssCorrectionServiceSettings,
        WIFI_STATUS             = WiFiState,
        WIFI_CONFIGS            = WiFiConfigs,
        WIFI_SEARCH             = WiFiSearch,
        DEVICE_FW_VERSION       = DeviceFwVersion,
        DEVICE_APP_MODE         = DeviceAppMode,
        DEVICE_RTK_MODE         = DeviceRtkMode,
        DEVICE_SURVEY_IN        = DeviceSurveyIn,
        DEVICE_SERIAL_NUMBER    = DeviceSerialNumber,
        DEVICE_IMEI             = DeviceImei,
        DEVICE_IMSI             = DeviceImsi,

    }
}
