/*
 * Turns frames from the connected unit into vehicle state. HandleMessage sends binary frames to
 * HandleGPlusMessage and NMEA text lines to HandleNmeaMessage, and each decoded frame overwrites a
 * long-lived message object kept in a property. u-blox NAV frames carried inside serial-data
 * frames update position, single- and multi-antenna heading and their yaw rates, while IMU frames
 * are rotated into the mounting attitude. A periodic Update(elapsedTime) then smooths gyro and
 * accelerometer values, blends the heading sources into GyroIntegratedAttitude and
 * CalculatedGnssProperties, and sets Direction. UpdateMobileStatus and EstimatePositionAndAttitude
 * only read that blended state, so their results reflect the most recent call to Update.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Aid.Geometry;
using Aid.Navigation;
using Aid.Rtcm;
using Aid.Utility;
using Aid.Utility.Modem;
using Aid.AgriBusNavi;
using KalmanDemo;

namespace Aid.AgriBusGPlus
{
    /// <summary>
    /// Keeps one reusable instance per message type; incoming frames are copied into these with
    /// OverWriteWith rather than allocated, so readers always see the latest frame of each kind.
    /// </summary>
    public class AgriBusGPlusCore
    {
        // ==============================================================
        // 定数
        // ==============================================================
        public const string SerialNumberHeaderGPlus = "AGBGP-SN-";
        /// <summary>
        /// DeviceType compares the start of the reported serial number against these two prefixes,
        /// in this order.
        /// </summary>
        public const string SerialNumberHeaderSgd = "SGDUN-SN-";

        /// <summary>
        /// Smoothing ratio for the blended single-antenna heading; multiplied by
        /// HeadingLowPassFilterBaseTime it gives the minimum smoothing span, e.g. 0.5 * 2000 = 1000
        /// ms.
        /// </summary>
        public const double DefaultSingleAntennaHeadingLowPassFilterRatio = 0.5;
        /// <summary>
        /// A ratio of 0 makes the smoothing span 0, so the blend factor in UpdateAccel becomes
        /// elapsed / elapsed = 1 and the filtered value jumps straight to the input.
        /// </summary>
        public const double DefaultImuAccelLowPassFilterRatio = 0.0;
        /// <summary>
        /// Same rule as the accelerometer ratio: at 0 the gyro factor in Update is 1, so ImuGyro
        /// equals the newest filtered reading.
        /// </summary>
        public const double DefaultImuGyroLowPassFilterRatio = 0.0;

        /// <summary>
        /// Base spans in milliseconds; each filter uses factor = elapsed / max(ratio * base,
        /// elapsed), so the factor never exceeds 1.
        /// </summary>
        private const double HeadingLowPassFilterBaseTime = 2000; // [msec]
        private const double AccelLowPassFilterBaseTime = 1000; // [msec]
        private const double GyroLowPassFilterBaseTime = 1000; // [msec]

        /// <summary>
        /// In Update, a speed below this value sets Direction to Neutral, but only while a
        /// multi-antenna heading is available.
        /// </summary>
        public const float VehicleStoppedVelocityThreshold = 0.04f;

        /// <summary>
        /// Fixed per-Update weight for ImuGyroLowPass: starting from 0 with a steady input of 10,
        /// the first call gives 1, the second 1.9.
        /// </summary>
        public const double ImuGyroLowPassRatio = 0.1;
        /// <summary>
        /// HandleNmeaMessage fully decodes NMEA sentences only when no NAV-HPPOSLLH frame has
        /// arrived within this many milliseconds.
        /// </summary>
        private const uint UbxNavHpposLlhMessageTimeoutMs = 3000;

        // ============================================================================
        // 定数の定義
        // ============================================================================
        // RegexPatternNmeaGxGGA: NMEA文字列判定正規表現
        private const string RegexPatternNmeaGxGGA = @"^\$G.GGA,";
        /// <summary>
        /// Passed to ImuGyroZFilter.Reset in the constructor, in the order QX, QV, R, PD, IX.
        /// </summary>
        private const double ImuGyroZFilterQX = 4.0;
        private const double ImuGyroZFilterQV = 8.0;
        private const double ImuGyroZFilterR = 20.0;
        private const double ImuGyroZFilterPD = 0.0;
        private const double ImuGyroZFilterIX = 0.0;

        /// <summary>
        /// Ratio for MultiAntennaGyroZLowPass, which smooths the yaw rate derived from successive
        /// NAV-RELPOSNED headings.
        /// </summary>
        private const double MultiAntennaGyroZLowPassRatio = 0.02;
        /// <summary>
        /// Smoothing for the difference between IMU yaw rate and multi-antenna yaw rate that Update
        /// feeds in while the vehicle is Neutral.
        /// </summary>
        private const double GyroZDriftAutoCalLowPassRatio = 0.05;
        /// <summary>
        /// When the variance of that smoothed difference stays below this value, Update increments
        /// GyroDriftZDetectCount; otherwise it resets the count to 0.
        /// </summary>
        private const double GyroZDriftAutoCalValianceThreshold = 0.01;
        private const int GyroDriftZDetectCountThreshold = 200;
        private const double GyroZDriftDetectThreshold = 0.1;


        // ==============================================================
        // 列挙値
        // ==============================================================
        public enum DeviceTypeEnum
        {
            /// <summary>
            /// Reported when no device-info frame has been received yet, or when the serial number
            /// matches neither prefix.
            /// </summary>
            NotAvailable = -1,
            GPlus = 0,
            Sgd = 1,
        }

        // ==============================================================
        // プロティイ
        // ==============================================================
        public ImuSourceEnum ImuSource { get; set; } = ImuSourceEnum.ExternalGnss;
        public MessageDecoder MessageDecoder { get; } = new MessageDecoder();
        protected AckMessageQueue AckMessageQueue { get; } = new AckMessageQueue();
        protected ImuDimensionConverter ImuDimensionConv { get; } = new ImuDimensionConverter();

        /// <summary>
        /// Output of Update: the blended heading, speed, roll and pitch are written here from
        /// GnssPropertiesSource.
        /// </summary>
        public GnssProperties CalculatedGnssProperties { get; } = new GnssProperties();
        /// <summary>
        /// Filled from Gnss1Properties on every Update before CalculatedGnssProperties is derived
        /// from it.
        /// </summary>
        public GnssProperties GnssPropertiesSource { get; } = new GnssProperties();
        /// <summary>
        /// Receives data from frames whose source is AddressEnum.Gnss1 and from every NMEA line
        /// passed to HandleMessage; Gnss2Properties receives only Gnss2 frames.
        /// </summary>
        protected GnssProperties Gnss1Properties { get; } = new GnssProperties();
        protected GnssProperties Gnss2Properties { get; } = new GnssProperties();

        public UbxNavSatMessage Gnss1UbxNavSatMessage { get; } = new UbxNavSatMessage();
        public UbxNavSatMessage Gnss2UbxNavSatMessage { get; } = new UbxNavSatMessage();

        /// <summary>
        /// Device timestamp of the latest NAV-RELPOSNED frame; Update measures the age of the IMU
        /// sample against it before using the gyro integral.
        /// </summary>
        private volatile uint RelativePositionReceivedTimeStamp;

        /// <summary>
        /// Velocity vector from the latest NAV-PVT frame, updated even when the frame's source
        /// address is not a known GNSS.
        /// </summary>
        public Vector3 SingleAntennaVelocity { get; private set; } = Vector3.Zero;

        /// <summary>
        /// Null until the first NAV-PVT from a known GNSS; it also holds the previous heading, from
        /// which SingleAntennaGyroZ is derived.
        /// </summary>
        public float? SingleAntennaHeading { get; private set; }
        public float? SingleAntennaGyroZ { get; private set; }
        /// <summary>
        /// Relative antenna position from the latest NAV-RELPOSNED frame.
        /// </summary>
        public Vector3? RelativePosition { get; private set; }
        public uint RelativePositionFlags { get; private set; }
        public GnssMblStatusEnum HeadingStatus { get; private set; }
        /// <summary>
        /// Set from NAV-RELPOSNED and cleared by Update once that message times out, which switches
        /// Update back to the single-antenna heading.
        /// </summary>
        public float? MultiAntennaHeading { get; private set; }
        /// <summary>
        /// Yaw rate from two consecutive multi-antenna headings; null after the first frame or
        /// whenever either heading is missing.
        /// </summary>
        public float? MultiAntennaGyroZ { get; private set; }


        public LowPassFilter MultiAntennaGyroZLowPass { get; } = new LowPassFilter();

        public DigitalInDataMessage DigitalInDataMessage { get; } = new DigitalInDataMessage();
        /// <summary>
        /// Per-channel latch: bit 0 mirrors the input state and bit 1 is set whenever that state
        /// changes, e.g. stored 0 with incoming state 1 becomes 3.
        /// </summary>
        public int[] DigitalInSWState { get; set; } = new int[8] { 0, 0, 0, 0, 0, 0, 0, 0 };


        private ImuDataMessage ImuDataMessage { get; } = new ImuDataMessage();
        private ImuDataNewMessage ImuDataNewMessage { get; } = new ImuDataNewMessage();
        protected GPlusImuConversionMatrixMessage GPlusImuConversionMatrixMessage { get; } = new GPlusImuConversionMatrixMessage();
        protected GPlusMountingInfoMessage GPlusMountingInfoMessage { get; } = new GPlusMountingInfoMessage();

        protected FWUpdateStatusMessage FWUpdateStatusMessage { get; } = new FWUpdateStatusMessage();
        protected FWUpdateStatusMessage LastFWUpdateStatusMessage { get; set; }

        public SarInfoMessage SarInfoMessage { get; } = new SarInfoMessage();

        protected ImuMountingFaceEnum MountingFace { get; set; }
        protected ImuDeviceFaceEnum DeviceFace { get; set; }

        /// <summary>
        /// Rebuilt from MountingAttitude on every IMU frame by UpdateImuConversionSettings, before
        /// the accelerometer and gyro conversions that use it.
        /// </summary>
        public Matrix3 ImuMountingAttitudeMatrix { get; private set; } = Matrix3.Identity;
        public Vector3 ImuAccelRaw { get; private set; } = Vector3.Zero;
        /// <summary>
        /// Third column of ImuAccelRawConvertedMatrix, i.e. the unit gravity direction expressed in
        /// the mounting frame.
        /// </summary>
        public Vector3 ImuAccelRawConverted { get; private set; } = Vector3.Zero;
        public Matrix3 ImuAccelRawConvertedMatrix { get; private set; } = Matrix3.Identity;
        /// <summary>
        /// Assigned straight from the converted values, so the filtered pair currently equals the
        /// converted pair.
        /// </summary>
        public Vector3 ImuAccelRawFiltered { get; private set; } = Vector3.Zero;
        public Matrix3 ImuAccelRawFilteredMatrix { get; private set; } = Matrix3.Identity;
        /// <summary>
        /// Smoothed by UpdateAccel; ImuRoll and ImuPitch are computed from this vector.
        /// </summary>
        public Vector3 ImuAccel { get; private set; } = Vector3.Zero;
        public Matrix3 ImuAccelMatrix { get; private set; } = Matrix3.Identity;
        private Vector3 ImuAccelIntegralRaw { get; set; } = Vector3.Zero;
        public Aid.Geometry.Attitude MountingAttitude { get; set; }

        /// <summary>
        /// Device timestamp of the latest IMU sample; used both for the interval between samples
        /// and for the sample's age relative to the RELPOSNED timestamp.
        /// </summary>
        public uint ImuTimeStamp { get; private set; } = 0;
        public Attitude ImuGyroRaw { get; private set; }
        public Attitude ImuGyroRawConverted { get; private set; }
        public Attitude ImuGyroRawFiltered { get; private set; }
        /// <summary>
        /// Low-pass version of ImuGyroRawFiltered, advanced once per Update call.
        /// </summary>
        public Attitude ImuGyro { get; private set; }
        /// <summary>
        /// Gyro integral as reported by the device, before conversion into the mounting frame.
        /// </summary>
        public Attitude ImuGyroIntegralRaw { get; private set; }
        public Attitude ImuGyroIntegralRawConverted { get; private set; }
        public Attitude ImuGyroIntegralRawFiltered { get; private set; }
        private LowPassFilter GyroZDriftAutoCalLowPass { get; } = new LowPassFilter();
        /// <summary>
        /// Counts consecutive Neutral Updates in which the drift difference showed low variance.
        /// </summary>
        private int GyroDriftZDetectCount { get; set; } = 0;        
        /// <summary>
        /// Drift estimate subtracted from ImuGyro by ImuGyroCalibrated and scaled by the sample age
        /// in Update.
        /// </summary>
        public Attitude ImuGyroDrift { get; set; }
        public Attitude ImuGyroCalibrated
        {
            get
            {
                // Computed on every read, so it follows changes to ImuGyro and ImuGyroDrift
                // immediately; EstimatePositionAndAttitude integrates this rate.
                return this.ImuGyro - this.ImuGyroDrift;
            }
        }

        /// <summary>
        /// Configured once in the constructor from the ImuGyroZFilter constants.
        /// </summary>
        private Kalman1D ImuGyroZFilter { get; } = new Kalman1D();



        /// <summary>
        /// Smoothed with the fixed ImuGyroLowPassRatio independent of elapsed time; its Z component
        /// is compared with the multi-antenna yaw rate for drift detection.
        /// </summary>
        public Attitude ImuGyroLowPass { get; private set; }
        /// <summary>
        /// Roll and pitch from the smoothed accelerometer in UpdateAccel; Update adds antenna
        /// attitude offsets to copies of them, not to these properties.
        /// </summary>
        public float ImuRoll { get; private set; }
        public float ImuPitch { get; private set; }

        /// <summary>
        /// Reset to zero on each NAV-RELPOSNED frame.
        /// </summary>
        private Vector3 LastEstimatedPositionOffset { get; set; } = Vector3.Zero;

        /// <summary>
        /// Tuning ratios read by Update and UpdateAccel on each call, so changes take effect on the
        /// next call.
        /// </summary>
        public double SingleAntennaHeadingLowPassFilterRatio { get; set; } = DefaultSingleAntennaHeadingLowPassFilterRatio;
        public double ImuAccelLowPassFilterRatio { get; set; } = DefaultImuAccelLowPassFilterRatio;
        public double ImuGyroLowPassFilterRatio { get; set; } = DefaultImuGyroLowPassFilterRatio;

        /// <summary>
        /// Host timer count and device timestamp captured when a NAV-HPPOSLLH position arrives.
        /// </summary>
        public ulong PositionReceivedTimerCount { get; private set; } = 0;
        public uint PositionReceivedTimeStamp { get; private set; } = 0;

        public UbxNavPvtMessage UbxNavPvtMessage { get; } = new UbxNavPvtMessage();
        protected UbxNavHpposLlhMessage UbxNavHpposLlhMessage { get; } = new UbxNavHpposLlhMessage();
        protected UbxNavRelposNedMessage UbxNavRelposNedMessage { get; } = new UbxNavRelposNedMessage();
        protected UbxNavVelNedMessage UbxNavVelNedMessage { get; } = new UbxNavVelNedMessage();

        /// <summary>
        /// X holds pitch, Y roll and Z heading, in degrees, as assembled at the end of Update.
        /// </summary>
        public Attitude GyroIntegratedAttitude { get; private set; }
        public Matrix3 GyroIntegratedAttitudeMatrix { get; private set; }
        /// <summary>
        /// Reset to zero whenever a new NAV-HPPOSLLH position is received.
        /// </summary>
        public Vector3 PositionOffsetIntegral { get; private set; }

        /// <summary>
        /// Travel direction set at the end of each Update; EstimatePositionAndAttitude uses it to
        /// sign the speed.
        /// </summary>
        public Aid.Navigation.MobileStatus.DirectionEnum Direction { get; private set; }

        protected CanDataMessage CanDataMessage { get; } = new CanDataMessage();
        public AutoDriveSteerStatusMessage AutoDriveSteerStatus { get; } = new AutoDriveSteerStatusMessage();
        public AutoDriveSteerCommandMessage AutoDriveSteerCommmnd { get; } = new AutoDriveSteerCommandMessage();
        public AutoDriveSpeedAndDirectionCommandMessage AutoDriveSpeedAndDirectionCommand { get; } = new AutoDriveSpeedAndDirectionCommandMessage();
        public AutoDriveHitchAndPtoCommandMessage AutoDriveHitchAndPtoCommand { get; } = new AutoDriveHitchAndPtoCommandMessage();
        public HxgnSteerStatusMessage HxgnSteerStatus { get; } = new HxgnSteerStatusMessage();
        public HxgnEncoderPositionFeedbackMessage HxgnEncoderPositionFeedback { get; } = new HxgnEncoderPositionFeedbackMessage(MessageFunctionEnum.Value, AddressEnum.Navi, AddressEnum.AutoDrive);
        public HxgnSafetyFeedbackMessage HxgnSafetyFeedbackMessage { get; } = new HxgnSafetyFeedbackMessage(MessageFunctionEnum.Value, AddressEnum.Navi, AddressEnum.AutoDrive);

        public MamSteerCommandMessage MamSteerCommmnd { get; } = new MamSteerCommandMessage(MessageFunctionEnum.Command, AddressEnum.Mam, AddressEnum.Navi);
        public MamRobotCommandMessage MamRobotCommmnd { get; } = new MamRobotCommandMessage(MessageFunctionEnum.Command, AddressEnum.Mam, AddressEnum.Navi);
        public MamSteerStatusMessage MamSteerStatus { get; } = new MamSteerStatusMessage(MessageFunctionEnum.Value, AddressEnum.Navi, AddressEnum.Mam);

        public bool MamSteerActivated { get; set; } = false;

        public ModemStatusMessage ModemStatus { get; } = new ModemStatusMessage();
        public NtripClientStatusMessage NtripClientStatus { get; } = new NtripClientStatusMessage();
        public DeviceAuthenticationMessage DeviceAuthentication { get; } = new DeviceAuthenticationMessage();
        public KeyaSteerStatusMessage KeyaSteerStatus { get; } = new KeyaSteerStatusMessage();
        public FwVersionMessage FwVersionEsp { get; } = new FwVersionMessage();
        public FwVersionMessage FwVersionNxp { get; } = new FwVersionMessage();
        public RtkModeMessage RtkModeMessage { get; } = new RtkModeMessage();
        public GnssCorrectionSettingsMessage GnssCorrectionSettingsMessage { get; } = new GnssCorrectionSettingsMessage(MessageFunctionEnum.Value);
        private AckMessage AckMessage { get; } = new AckMessage();

        /// <summary>
        /// Null until the first device-info frame; the bootloader, version and device-type
        /// properties below read from it and fall back when it is null.
        /// </summary>
        public GPlusDeviceInfoValueMessage GPlusDeviceInfoValueMessage { get; protected set; } = null;

        public bool IsInBootloaderMode
        {
            get
            {
                // Reports false when no device-info frame has arrived yet.
                if (this.GPlusDeviceInfoValueMessage != null)
                {
                    if (this.GPlusDeviceInfoValueMessage.IsInBootloaderMode)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public Aid.Utility.Version BootLoaderVersion
        {
            get
            {
                // Null instead of a version object when no device-info frame has been received.
                if (this.GPlusDeviceInfoValueMessage == null)
                {
                    return null;
                }

                return new Aid.Utility.Version(this.GPlusDeviceInfoValueMessage.BootLoaderVersion);
            }
        }

        public Aid.Utility.Version FirmwareVersion
        {
            get
            {
                if (this.GPlusDeviceInfoValueMessage == null)
                {
                    return null;
                }

                return new Aid.Utility.Version(this.GPlusDeviceInfoValueMessage.FirmwareVersion);
            }
        }

        public DeviceTypeEnum DeviceType
        {
            get
            {
                if (this.GPlusDeviceInfoValueMessage == null)
                {
                    return DeviceTypeEnum.NotAvailable;
                }

                // The GPlus prefix is checked first; a serial number matching neither prefix
                // yields NotAvailable.
                if (this.GPlusDeviceInfoValueMessage.SerialNumber.StartsWith(SerialNumberHeaderGPlus) == true)
                {
                    return DeviceTypeEnum.GPlus;
                }

                if (this.GPlusDeviceInfoValueMessage.SerialNumber.StartsWith(SerialNumberHeaderSgd) == true)
                {
                    return DeviceTypeEnum.Sgd;
                }

                return DeviceTypeEnum.NotAvailable;
            }
        }

        /// <summary>
        /// Antenna offset from the reference point in the body frame; UpdateMobileStatus rotates it
        /// by the current attitude before subtracting it from the UTM position.
        /// </summary>
        public Vector3 GnssAntennaPosFromRefPoint { get; set; } = Vector3.Zero;
        /// <summary>
        /// Added to the multi-antenna heading and to roll and pitch in Update, but only while a
        /// multi-antenna heading is available.
        /// </summary>
        public Attitude GnssAntennaAttitudeOffset { get; set; } = Attitude.Zero;

        public bool UseGeoMagHeading { get; set; } = false;
        public float MagOffset { get; set; } = 0;

        public Aid.IsoNetwork.IsoNetworkProxy IsoNetworkProxy { get; } = new Aid.IsoNetwork.IsoNetworkProxy();
        public IsoWSMessage IsoWSMessageRx { get; } = new IsoWSMessage();
        public IsoWSMessage IsoWSMessageTx { get; } = new IsoWSMessage();
        public IsoWSFragmentMessage IsoWSFragmentMessageRx { get; } = new IsoWSFragmentMessage();

        /// <summary>
        /// Set only through derived classes; nothing in this class changes either flag.
        /// </summary>
        public bool Activated { get; protected set; } = false;
        public bool IsFlashUpdating { get; protected set; } = false;

        // ==============================================================
        // コンストラクタ
        // ==============================================================
        public AgriBusGPlusCore()
        {
            // Sets both filter ratios and primes the Kalman filter so the first IMU frame finds
            // them configured.
            this.MultiAntennaGyroZLowPass.Ratio = MultiAntennaGyroZLowPassRatio;
            this.GyroZDriftAutoCalLowPass.Ratio = GyroZDriftAutoCalLowPassRatio;
            this.ImuGyroZFilter.Reset(
                ImuGyroZFilterQX, 
                ImuGyroZFilterQV, 
                ImuGyroZFilterR, 
                ImuGyroZFilterPD, 
                ImuGyroZFilterIX);
        }

        // ==============================================================
        // 公開メソッド
        // ==============================================================
        public void HandleMessage(IBinaryMessage msg)
        {
            // GPlus通信メッセージの処理
            if (msg is AgriBusGPlusMessage)
            {                
                // Binary frames are checked first; a frame that is neither a GPlus message nor an
                // NMEA message is ignored.
                this.HandleGPlusMessage((AgriBusGPlusMessage)(msg));

                return;
            }

            // NMEA-0183メッセージの処理
            if (msg is Nmea0183Message)
            {
                // NMEA lines carry no source address here, so they are always applied to
                // Gnss1Properties.
                this.HandleNmeaMessage((Nmea0183Message)(msg), this.Gnss1Properties);
                return;
            }            
        }

        // ==============================================================
        // プライベートメソッド
        // ==============================================================
        private void HandleGPlusMessage(AgriBusGPlusMessage gpmsg)
        {
            // アクノリッジメッセージの場合
            if (gpmsg.MessageFunction == MessageFunctionEnum.Ack)
            {
                // データ長さが 2 ?
                if (gpmsg.PayloadLength == 2)
                {
                    // Only two-byte-payload acks are decoded; the copy is registered with
                    // AckMessageQueue so a waiting sender can match it, and every other ack frame
                    // is discarded.
                    this.AckMessage.OverWriteWith(gpmsg);
                    this.AckMessageQueue.RegisterAckMessage(this.AckMessage);

                    gpmsg = this.AckMessage;

                    // Every result case ends in break, so within this method registering the ack
                    // in the queue is its only effect.
                    switch (this.AckMessage.Result)
                    {
                        // 正常
                        case AckMessage.ResultEnum.NoError:

                            break;

                        // CRCエラー
                        case AckMessage.ResultEnum.CrcError:

                            break;

                        // 未定義の機能を含むメッセージ
                        case AckMessage.ResultEnum.MessageIDError:
                            
                            break;


                        // 未定義の機能を含むメッセージ
                        case AckMessage.ResultEnum.MessageTypeError:

                            break;

                        // メッセージの送信指定先アドレスの記述に誤りがある
                        case AckMessage.ResultEnum.AddressError:

                            break;

                        // CAN-BUSに問題がある
                        case AckMessage.ResultEnum.CanError:

                            break;

                        // デバイスがビジーで受け入れ不可能
                        case AckMessage.ResultEnum.StatusError:

                            break;

                        // メッセージのデータ部に誤りがある
                        case AckMessage.ResultEnum.DataError:

                            break;

                        // 処理に失敗した
                        case AckMessage.ResultEnum.ProcessingError:

                            break;

                        // サービスがない、またはセンサーが接続されていない
                        case AckMessage.ResultEnum.NotAvailableError:

                            break;


                        // 処理無効なモード
                        case AckMessage.ResultEnum.InactivatedError:

                            break;

                        default:
                            break;
                    }

                    return;
                }

                return;
            }


            // 送信元アドレスから Gnss センサーを特定
            GnssProperties gnssProperties = null;
            UbxNavSatMessage satMessage = null;
            // Only Gnss1 and Gnss2 sources get property and NAV-SAT targets; any other source
            // leaves both null, which HandleSerialDataMessage checks before updating them.
            switch (gpmsg.SourceAddress)
            {
                case AddressEnum.Gnss1:
                    gnssProperties = this.Gnss1Properties;
                    satMessage = this.Gnss1UbxNavSatMessage;
                    break;
                case AddressEnum.Gnss2:
                    gnssProperties = this.Gnss2Properties;
                    satMessage = this.Gnss2UbxNavSatMessage;
                    break;
            }

            // Non-ack frames are dispatched by type; most cases accept only Value frames and copy
            // them into the matching long-lived message object.
            switch (gpmsg.MessageType)
            {                
                case MessageTypeEnum.DigitalInData:

                    this.DigitalInDataMessage.OverWriteWith(gpmsg);
                    gpmsg = this.DigitalInDataMessage;

                    // Visits each channel the frame reports and compares only bit 0 with the
                    // stored state.
                    for (int i = 0; i < this.DigitalInDataMessage.NumOfChannels; i++)
                    {
                        if ((this.DigitalInSWState[i] & 0x01) != (this.DigitalInDataMessage.Data[i].State & 0x01))
                        {
                            // Stores the new state with bit 1 set to flag the change, e.g. stored
                            // 3 with incoming state 0 becomes 2.
                            this.DigitalInSWState[i] = ((this.DigitalInDataMessage.Data[i].State & 0x01) | 0x02);
                        }
                    }

                    break;
                
                case MessageTypeEnum.GPlusDeviceInfo:

                    // The device-info object is created on first receipt, which is what makes
                    // IsInBootloaderMode and the version properties start reporting.
                    if (this.GPlusDeviceInfoValueMessage == null)
                    {
                        this.GPlusDeviceInfoValueMessage = new GPlusDeviceInfoValueMessage();
                    }

                    this.GPlusDeviceInfoValueMessage.OverWriteWith(gpmsg);
                    gpmsg = this.GPlusDeviceInfoValueMessage;
                                        
                    break;

                case MessageTypeEnum.GnssCorrectionServiceSettings:
                    this.GnssCorrectionSettingsMessage.OverWriteWith(gpmsg);

                    gpmsg = this.GnssCorrectionSettingsMessage;

                    break;

                case MessageTypeEnum.SerialData:
                    {                        
                        // Serial frames may carry NMEA text or u-blox binary; the helper returns
                        // the specialised object when it recognises the content.
                        gpmsg = this.HandleSerialDataMessage(gpmsg, gnssProperties, satMessage);                        
                    }
                    break;                
  
                case MessageTypeEnum.CanData:
                    
                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        CanDataMessage.OverWriteWith(gpmsg);
                        gpmsg = CanDataMessage;

                        // CAN frames are routed by identifier; the encoder feedback also requires
                        // byte 18 of the frame to equal 0x3E.
                        if (this.CanDataMessage.CanId == this.MamSteerStatus.CanId)
                        {
                            this.MamSteerStatus.OverWriteWith(gpmsg);                                                        
                        }
                        else if(this.CanDataMessage.CanId == this.HxgnEncoderPositionFeedback.CanId && this.CanDataMessage.BinaryData[18] == 0x3E)
                        {
                            this.HxgnEncoderPositionFeedback.OverWriteWith(gpmsg);
                        }
                        else if ((this.CanDataMessage.CanId & 0xFFFFFF) == (this.HxgnSafetyFeedbackMessage.CanId & 0xFFFFFF))
                        {

                            // The safety feedback matches on the low 24 bits of the identifier
                            // only, so frames differing only in the top byte still land here.
                            this.HxgnSafetyFeedbackMessage.OverWriteWith(gpmsg);

                        }                                               
                    }

                    break;
                
                case MessageTypeEnum.ImuData:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        // Previous timestamps are read before the overwrite so the elapsed times
                        // below compare consecutive samples.
                        uint prevDevTimeStamp = ImuDataMessage.DeviceTimeStamp;
                        ulong prevTimeStamp = ImuDataMessage.TimeStamp;
                        ImuDataMessage.OverWriteWith(gpmsg);
                        gpmsg = ImuDataMessage;
                        this.ImuTimeStamp = ImuDataMessage.DeviceTimeStamp;
                        // Unsigned subtraction wraps around, e.g. previous 4294967290 and current
                        // 10 give 16.
                        uint devElapsedTime = this.ImuTimeStamp - prevDevTimeStamp;
                        ulong elapsedTime = ImuDataMessage.TimeStamp - prevTimeStamp;

                        // Conversion settings must be refreshed before the accelerometer and gyro
                        // updates, which both read ImuMountingAttitudeMatrix and the converter
                        // faces.
                        this.UpdateImuConversionSettings();

                        this.ImuAccelRaw = ImuDataMessage.Accel;                        
                        this.UpdateImuAccelRawToMountingAttitude();

                        this.ImuGyroRaw = ImuDataMessage.Gyro;                        
                        this.ImuGyroIntegralRaw = ImuDataMessage.GyroIntegral;
                        // The device interval drives the gyro Z filter step; the host interval is
                        // passed along as well.
                        this.UpdateImuGyroRawToMountingAttitude(devElapsedTime, elapsedTime);
                    }

                    break;
                
                case MessageTypeEnum.ImuDataNew:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        uint prevDevTimeStamp = ImuDataNewMessage.DeviceTimeStamp;
                        ulong prevTimeStamp = ImuDataNewMessage.TimeStamp;
                        ImuDataNewMessage.OverWriteWith(gpmsg);
                        gpmsg = ImuDataNewMessage;
                        this.ImuTimeStamp = ImuDataNewMessage.DeviceTimeStamp;
                        uint devElapsedTime = this.ImuTimeStamp - prevDevTimeStamp;
                        ulong elapsedTime = ImuDataNewMessage.TimeStamp - prevTimeStamp;

                        this.UpdateImuConversionSettings();

                        this.ImuAccelRaw = ImuDataNewMessage.Accel;
                        // Only the newer IMU format carries an accelerometer integral; the older
                        // format leaves ImuAccelIntegralRaw unchanged.
                        this.ImuAccelIntegralRaw = ImuDataNewMessage.AccelIntegral;
                        this.UpdateImuAccelRawToMountingAttitude();

                        this.ImuGyroRaw = ImuDataNewMessage.Gyro;                        
                        this.ImuGyroIntegralRaw = ImuDataNewMessage.GyroIntegral;
                        this.UpdateImuGyroRawToMountingAttitude(devElapsedTime, elapsedTime);
                    }

                    break;

                case MessageTypeEnum.FWUpdateStatus:
                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.FWUpdateStatusMessage.OverWriteWith(gpmsg);
                        gpmsg = this.GPlusMountingInfoMessage;                        
                        this.LastFWUpdateStatusMessage = this.FWUpdateStatusMessage;
                    }
                    break;

                case MessageTypeEnum.SarInfo:
                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.SarInfoMessage.OverWriteWith(gpmsg);
                        gpmsg = this.SarInfoMessage;
                    }
                    break;
                
                case MessageTypeEnum.AutoDriveSteerStatus:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        AutoDriveSteerStatus.OverWriteWith(gpmsg);
                        gpmsg = AutoDriveSteerStatus;                        
                    }

                    break;

                case MessageTypeEnum.HxgnSteerStatus:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.HxgnSteerStatus.OverWriteWith(gpmsg);
                        gpmsg = this.HxgnSteerStatus;
                    }

                    break;

                case MessageTypeEnum.KeyaSteerStatus:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {

                        this.KeyaSteerStatus.OverWriteWith(gpmsg);
                        gpmsg = this.KeyaSteerStatus;

                    }

                    break;

                case MessageTypeEnum.ModemStatus:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        ModemStatus.OverWriteWith(gpmsg);
                        gpmsg = ModemStatus;
                    }

                    break;

                case MessageTypeEnum.NtripClientStatus:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        NtripClientStatus.OverWriteWith(gpmsg);
                        gpmsg = NtripClientStatus;
                    }

                    break;

                case MessageTypeEnum.DeviceAuthentication:

                    // Unlike most cases, the authentication frame is copied whatever its message
                    // function.
                    DeviceAuthentication.OverWriteWith(gpmsg);

                    break;

                case MessageTypeEnum.DeviceFwVersion:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        // Firmware versions are kept per source: MCU1 fills FwVersionEsp and MCU2
                        // fills FwVersionNxp; other sources are ignored.
                        if (gpmsg.SourceAddress == AddressEnum.MCU1)
                        {
                            this.FwVersionEsp.OverWriteWith(gpmsg);
                            gpmsg = this.FwVersionEsp;
                        }
                        else if (gpmsg.SourceAddress == AddressEnum.MCU2)
                        {
                            this.FwVersionNxp.OverWriteWith(gpmsg);
                            gpmsg = this.FwVersionNxp;
                        }
                    }

                    break;

                case MessageTypeEnum.DeviceRtkMode:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.RtkModeMessage.OverWriteWith(gpmsg);
                        gpmsg = this.RtkModeMessage;
                    }

                    break;

                case MessageTypeEnum.IsoWSData:

                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.IsoWSMessageRx.OverWriteWith(gpmsg);

                        if (gpmsg.SourceAddress == AddressEnum.IsoVT)
                        {
                            // Only frames from the IsoVT address are handed to the VT server;
                            // others are decoded but go no further.
                            this.IsoNetworkProxy.VTServer.HandleMessage(this.IsoWSMessageRx.WsMessage);
                        }
                    }
                    break;
                
                case MessageTypeEnum.IsoWSDataFragment:
                    if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
                    {
                        this.IsoWSFragmentMessageRx.OverWriteWith(gpmsg);

                        if (gpmsg.SourceAddress == AddressEnum.IsoVT)
                        {
                            // Fragment frames follow the same rule, handing the WsMessage exposed
                            // by the fragment object to the VT server.
                            this.IsoNetworkProxy.VTServer.HandleMessage(this.IsoWSFragmentMessageRx.WsMessage);
                        }
                    }
                    break;                                    
            }

        }

        /// <summary>
        /// Inspects the serial payload and returns the specialised message object it filled, or the
        /// original frame when the content is not recognised.
        /// </summary>
        private AgriBusGPlusMessage HandleSerialDataMessage(AgriBusGPlusMessage gpmsg, GnssProperties gnssProperties, UbxNavSatMessage satMessage)
        {
            if (gpmsg.MessageFunction == MessageFunctionEnum.Value)
            {
                // The carried serial payload starts at byte 12 of the frame, so bytes 12 and 13
                // hold the first two payload characters.
                byte[] data = gpmsg.BinaryData;
                byte first = (byte)data[12];
                byte second = (byte)data[13];

                // =========================================================
                // NMEAメッセージの場合
                // =========================================================
                if (first == '$')
                {
                    // The text is decoded as ASCII from the payload start for PayloadLength bytes;
                    // only GGA sentences are kept, and only for a known GNSS source.
                    string message = System.Text.Encoding.ASCII.GetString(gpmsg.BinaryData, 12, (int)(gpmsg.PayloadLength));

                    if (gnssProperties != null)
                    {
                        if (Regex.IsMatch(message, RegexPatternNmeaGxGGA) == true)
                        {
                            gnssProperties.LastGxggaMessage = message;
                            gnssProperties.GxggaMessageRxStatus.Update();
                        }
                    }                    
                }

                // =========================================================
                // UBXメッセージの場合
                // =========================================================
                else if (first == 0xb5 && second == 0x62)
                {
                    // The UBX payload starts after the 12-byte frame header plus the 6-byte UBX
                    // header (sync, class, id, length), hence 18.
                    int headerLength = 18;

                    // UBLOX - NAV-PVTメッセージの場合
                    if (data[14] == 0x01 && data[15] == 0x07 && data[16] == 0x5C && data[17] == 0x00)
                    {
                        // The previous device timestamp is kept so the heading rate below can be
                        // computed over the interval between two NAV-PVT frames.
                        long lastDevTimeStamp = UbxNavPvtMessage.DeviceTimeStamp;

                        this.UbxNavPvtMessage.OverWriteWith(gpmsg);
                        gpmsg = this.UbxNavPvtMessage;

                        // Adding the constant before the remainder keeps the interval non-negative
                        // when the device counter rolls over, e.g. last 1000 and now 1100 give
                        // 100.
                        long elapsedTime = (long)(UbxNavPvtMessage.DeviceTimeStamp - lastDevTimeStamp + 4294967295L) % 4294967295L;
                        this.SingleAntennaVelocity = this.UbxNavPvtMessage.VelocityVector;
                        // The velocity vector above is updated for any source, but headings and
                        // GNSS properties only when the source is a known GNSS.
                        if (gnssProperties != null)
                        {
                            // The rate needs a previous heading and a positive interval, e.g. 90
                            // to 95 degrees over 500 ms gives 10 degrees per second; otherwise the
                            // rate resets to null.
                            if (this.SingleAntennaHeading != null && 0 < elapsedTime)
                            {
                                // 1回目の受信以降の場合
                                this.SingleAntennaGyroZ = (this.UbxNavPvtMessage.Heading - (float)this.SingleAntennaHeading) / ((float)elapsedTime / 1000);
                            }
                            else
                            {
                                // 初期化
                                this.SingleAntennaGyroZ = null;
                            }

                            // Stored after the rate calculation so that it serves as the previous
                            // heading for the next frame.
                            this.SingleAntennaHeading = this.UbxNavPvtMessage.Heading;

                            gnssProperties.NumOfSats = this.UbxNavPvtMessage.NumOfSats;
                            gnssProperties.Hdop = this.UbxNavPvtMessage.Hdop;
                            gnssProperties.SingleAntennaHeading = this.UbxNavPvtMessage.Heading;
                            gnssProperties.SingleAntennaVelocity = this.UbxNavPvtMessage.Velocity;
                            // Marks the heading and velocity as freshly received for status
                            // tracking.
                            gnssProperties.SingleAntennaHeadingAndVelocityStatus.Update();
                            gnssProperties.GnssStatus = this.UbxNavPvtMessage.GnssStatus;
                        }
                    }


                    // UBLOX - NAV-HPPOSLLHメッセージの場合
                    else if (data[14] == 0x01 && data[15] == 0x14 && data[16] == 0x24 && data[17] == 0x00)
                    {
                        this.UbxNavHpposLlhMessage.OverWriteWith(gpmsg);
                        gpmsg = this.UbxNavHpposLlhMessage;

                        // Records the host timer count and device timestamp of the new position
                        // fix.
                        this.PositionReceivedTimerCount = TimerCountUtility.TimerCount;
                        this.PositionReceivedTimeStamp = this.UbxNavHpposLlhMessage.DeviceTimeStamp;
                        // A new absolute fix restarts the accumulated position offset from zero.
                        this.PositionOffsetIntegral = Vector3.Zero;
                        
                        if (gnssProperties != null)
                        {
                            gnssProperties.SingleAntennaHeadingAndVelocityStatus.Update();
                            gnssProperties.LatLonPoint = this.UbxNavHpposLlhMessage.LatLonPoint;
                            gnssProperties.UtmPoint = this.UbxNavHpposLlhMessage.UtmPoint;
                            // Both the lat/lon and UTM forms of the position are stored before the
                            // position status is marked fresh.
                            gnssProperties.PositionStatus.Update();
                        }
                    }


                    // UBLOX - NAV-RELPOSNEDメッセージの場合
                    else if (data[14] == 0x01 && data[15] == 0x3C)
                    {
                        // Previous timestamp kept for the multi-antenna yaw-rate interval,
                        // computed with the same rollover-safe remainder as NAV-PVT.
                        long lastDeviceTimeStamp = this.UbxNavRelposNedMessage.DeviceTimeStamp;
                        this.UbxNavRelposNedMessage.OverWriteWith(gpmsg);
                        gpmsg = this.UbxNavRelposNedMessage;

                        long elapsedTime = (long)(UbxNavRelposNedMessage.DeviceTimeStamp - lastDeviceTimeStamp + 4294967295L) % 4294967295L;
                        // This device timestamp is what Update compares with ImuTimeStamp to
                        // decide whether the gyro integral can correct the heading.
                        this.RelativePositionReceivedTimeStamp = UbxNavRelposNedMessage.DeviceTimeStamp;
                        // The flag word is read directly from payload offset 36, just past the
                        // 18-byte header.
                        this.RelativePositionFlags = BitConverter.ToUInt32(data, headerLength + 36);
                        this.HeadingStatus = this.UbxNavRelposNedMessage.HeadingStatus;

                        // A rate is derived only when both the previous and the new multi-antenna
                        // heading exist and time has advanced.
                        if (this.MultiAntennaHeading != null && this.UbxNavRelposNedMessage.MultiAntennaHeading != null && 0 < elapsedTime)
                        {
                            // The heading change is passed through Calc.ConvertDegree180 before
                            // being divided by the interval in seconds.
                            float headingDelta = (float)Calc.ConvertDegree180((float)this.UbxNavRelposNedMessage.MultiAntennaHeading - (float)this.MultiAntennaHeading);
                            this.MultiAntennaGyroZ = headingDelta / ((float)elapsedTime / 1000);
                            // Each new rate feeds the low-pass filter whose validity and output
                            // Update uses for gyro drift monitoring.
                            this.MultiAntennaGyroZLowPass.SetNewValue((double)this.MultiAntennaGyroZ);
                        }
                        else
                        {
                            // 初期化
                            this.MultiAntennaGyroZ = null;
                            // Without a usable rate the filter is cleared, which removes its valid
                            // output until new rates arrive.
                            this.MultiAntennaGyroZLowPass.Clear(true);
                        }

                        this.MultiAntennaHeading = this.UbxNavRelposNedMessage.MultiAntennaHeading;
                        // The multi-antenna heading is always written to Gnss1Properties,
                        // regardless of which GNSS sent the frame.
                        this.Gnss1Properties.MultiAntennaHeading = this.UbxNavRelposNedMessage.MultiAntennaHeading;

                        this.RelativePosition = this.UbxNavRelposNedMessage.RelativePosition;
                        // A new relative position restarts the estimated offset from zero.
                        LastEstimatedPositionOffset = Vector3.Zero;
                    }


                    // UBLOX - NAV-VELNEDメッセージの場合
                    else if (data[14] == 0x01 && data[15] == 0x12 && data[16] == 0x24 && data[17] == 0x00)
                    {
                        this.UbxNavVelNedMessage.OverWriteWith(gpmsg);
                        gpmsg = this.UbxNavVelNedMessage;
                    }


                    // UBLOX - NAV-SAT
                    else if (data[14] == 0x01 && data[15] == 0x35)
                    {
                        if (satMessage != null)
                        {
                            // NAV-SAT goes to the per-GNSS satellite object; an unknown source
                            // leaves the frame unconverted.
                            satMessage.OverWriteWith(gpmsg);
                            gpmsg = satMessage;
                        }
                    }
                }
            }

            // Callers reassign their reference to this result, so unrecognised frames come back
            // unchanged.
            return gpmsg;
        }

        /// <summary>
        /// Handles text sentences: GMIMU lines update the IMU state, and other sentences are
        /// decoded or kept depending on how recently a high-precision position arrived.
        /// </summary>
        private void HandleNmeaMessage(Nmea0183Message nmea0183Message, GnssProperties gnssProperties)
        {
            var allowNmea = true;
            var message = nmea0183Message.Message;

            // GMIMU(M5 Stack用ILESS IMU)メッセージの場合
            if (message.StartsWith("$GMIMU,"))
            {
                // Splitting on both commas and the asterisk puts the checksum in its own item, so
                // a complete GMIMU line yields at least 12 items.
                string[] items = message.Split(new char[] { ',', '*' });

                // Every field is parsed with the invariant culture; if any parse fails, or the
                // line has fewer than 12 items, the line is dropped without effect.
                if (12 <= items.Length
                    && allowNmea
                    && uint.TryParse(items[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out uint gmsAccelX)
                    && double.TryParse(items[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroYaw)
                    && double.TryParse(items[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroPitch)
                    && double.TryParse(items[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroRoll)
                    && double.TryParse(items[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuAccelX)
                    && double.TryParse(items[6], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuAccelY)
                    && double.TryParse(items[7], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuAccelZ)
                    && double.TryParse(items[8], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroIntegralYaw)
                    && double.TryParse(items[9], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroIntegralPitch)
                    && double.TryParse(items[10], NumberStyles.Float, CultureInfo.InvariantCulture, out double imuGyroIntegralRoll))
                {
					// The first field is the device timestamp; unsigned subtraction gives the
					// interval even across a counter rollover.
					uint elapsedTime = gmsAccelX - this.ImuTimeStamp;
                    this.ImuTimeStamp = gmsAccelX;

                    this.UpdateImuConversionSettings();

                    // The Y axis is negated, both for acceleration and for the pitch components of
                    // rate and integral below.
                    this.ImuAccelRaw = new Vector3(imuAccelX, -imuAccelY, imuAccelZ);                    
                    this.UpdateImuAccelRawToMountingAttitude();

                    this.ImuGyroRaw = new Attitude(imuGyroYaw, -imuGyroPitch, imuGyroRoll);                    
                    this.ImuGyroIntegralRaw = new Attitude(imuGyroIntegralYaw, -imuGyroIntegralPitch, imuGyroIntegralRoll);
                    // No host interval is available for this source, so 0 is passed.
                    this.UpdateImuGyroRawToMountingAttitude(elapsedTime, 0);

                    return;
                }
            }
            else
            { 
                // Ublox が配置されているGPSプラスユニットでは、GGAメッセージをNMEAで受信する。RTKの状態を示す品質情報が記録されている。
                //（UBX NAV-STATUS は、DGPSとGPSの切り替わりは分かるが、DGPSの初期化の状態は判定できない。）
                //ただし、Spresenceの様に UBX NAV-HPPOU-LLH メッセージで RTK の状態を示す 高精度データを受信している場合は、
                // GGAメッセージを棄却する必要がある。
                if (this.UbxNavHpposLlhMessage.CheckTimeout(UbxNavHpposLlhMessageTimeoutMs) == true)
                {
                    // With no NAV-HPPOSLLH in the last 3000 ms, the NMEA sentence is fully decoded
                    // into the GNSS properties.
                    Nmea0183Decoder.DecodeMessage(gnssProperties, message, false);
                }
                else
                { 
                    // While high-precision UBX positions are flowing, only the GGA text is kept,
                    // so NMEA positions do not replace the UBX ones.
                    if (Regex.IsMatch(message, RegexPatternNmeaGxGGA))
                    {
                        gnssProperties.LastGxggaMessage = message;
                        gnssProperties.GxggaMessageRxStatus.Update();
                    }
                }
            }
        }


	    /// <summary>
	    /// Copies the current faces into the converter and rebuilds the mounting matrix; the
	    /// accelerometer and gyro conversions depend on both.
	    /// </summary>
	    private void UpdateImuConversionSettings()
		{
			ImuDimensionConv.MountingFace = this.MountingFace;
			ImuDimensionConv.DeviceFace = this.DeviceFace;

            this.ImuMountingAttitudeMatrix = this.MountingAttitude.MatrixZyx;
		}

        private void UpdateImuAccelRawToMountingAttitude()
        {
            // The converted, normalised accelerometer reading becomes the new Z axis, i.e. the
            // gravity direction in device terms.
            Vector3 v_z1 = this.ImuDimensionConv.Convert(ImuAccelRaw).Normalize();

			// Z軸の値が0の場合、「逆行列を求めることが出来ない」ので例外が発生する
			// 仮の値を入れる
			if (v_z1.L == 0)
			{
				v_z1 = new Vector3(0, 0, 1);
			}

			// y軸(前)
			Vector3 v_y = new Vector3(0, 1, 0);

			//===================================================
			// 新y軸計算
			// 新y軸はv_y -> v_z1の方向をもったベクトルで、長さは1。
			//===================================================
			Vector3 v2 = -1 * v_z1;
			// v3 points from the new Z axis towards the forward axis; ip is the projection of that
			// difference onto -Z, equal to 1 minus Z·Y.
			Vector3 v3 = v_y - v_z1;
			double ip = Vector3.InnerProduct(v2, v3);
			double ii = v3.L / ip;
			// Scaling v3 by 1/ip and adding Z cancels the Z component: Z·(v3/ip) = -1 and Z·Z = 1,
			// so v_y1 lies perpendicular to the new Z, in the plane of forward and Z.
			Vector3 v_y1 = v3.Normalize() * ii - v2;
			// Normalised, this is the forward axis tilted onto the plane perpendicular to gravity.
			Vector3 v_y2 = v_y1.Normalize();

			//===================================================
			// 新x軸計算
			// 新x軸は、y軸 -> z軸正の方向に回転し、長さ1で、隣り合う軸に垂直であることが必要
			//===================================================
			Vector3 v_x = Vector3.OuterProduct(v_y2, v_z1);
			// The cross product of the new Y and Z gives the third axis, so the three columns form
			// a right-handed set of unit vectors.
			Vector3 v_x1 = v_x.Normalize();

			// 新とマのMatrix生成
			Matrix3 z1 = new Matrix3(
				v_x1.X, v_y2.X, v_z1.X,
				v_x1.Y, v_y2.Y, v_z1.Y,
				v_x1.Z, v_y2.Z, v_z1.Z);


			// The offset matrix is the identity, so multiplying by it and its inverse leaves z1
			// unchanged.
			Matrix3 matMountingAttitudeOffset = Matrix3.Identity;

			// Convert
			Matrix3 m = matMountingAttitudeOffset * z1 * matMountingAttitudeOffset.Inverse * this.ImuMountingAttitudeMatrix.Inverse;
			// Multiplying the mounting matrix on the left gives the conjugation M * z1 * M^-1
			// expressed in the mounting frame.
			m = this.ImuMountingAttitudeMatrix * m;

			// The third column of the result is the gravity direction in the mounting frame; with
			// identity mounting and gravity along (0,0,1), it stays (0,0,1).
			this.ImuAccelRawConvertedMatrix = m;
			Vector3 v_z2 = new Vector3(m.M13, m.M23, m.M33);
			this.ImuAccelRawConverted = v_z2;

			// No extra filtering is applied; the filtered values are the converted ones.
			this.ImuAccelRawFilteredMatrix = ImuAccelRawConvertedMatrix;
			this.ImuAccelRawFiltered = ImuAccelRawConverted;
		}

        /// <summary>
        /// Rotates the raw rate and raw integral into the mounting frame; only the rate passes
        /// through the Z filter step.
        /// </summary>
        private void UpdateImuGyroRawToMountingAttitude(uint devElapsedTime, ulong elapsedTime)
        {
			this.ImuGyroRawConverted = this.ConvertGyroRawToMountingAttitude(ImuGyroRaw);
            this.ImuGyroRawFiltered = this.ApplyFilterToGyroZ(
                this.ImuGyroZFilter, 
                this.ImuGyroRawConverted, 
                devElapsedTime);

            this.ImuGyroIntegralRawConverted = this.ConvertGyroRawToMountingAttitude(ImuGyroIntegralRaw);
            this.ImuGyroIntegralRawFiltered = this.ImuGyroIntegralRawConverted;
        }

		private Attitude ConvertGyroRawToMountingAttitude(Attitude gyroRaw)
		{
			// The converter first maps device axes; the result is then conjugated by the mounting
			// matrix so the rotation is expressed in the mounting frame.
			Attitude convertedAttitude = this.ImuDimensionConv.Convert(gyroRaw);
			Matrix3 m = this.ImuMountingAttitudeMatrix * convertedAttitude.MatrixZyx * this.ImuMountingAttitudeMatrix.Inverse;
			// Angles are extracted from the Z-Y-X matrix; 57.29577951308232 is 180/π, converting
			// radians to degrees.
			double az = Math.Atan2(m.M21, m.M11) * 57.29577951308232;	// heading
			double el = Math.Asin(-m.M31) * 57.29577951308232;	// pitch

			// The Attitude is built as (X rotation from M32/M33, pitch, heading), matching the X,
			// Y, Z order used elsewhere.
			return new Attitude(Math.Atan2(m.M32, m.M33) * 57.29577951308232, el, az);
		}

        private Attitude ApplyFilterToGyroZ(Kalman1D kalmanFilter, Attitude gyroConverted, uint elapsedTime)
        {
            if (0 < elapsedTime)
            {
                double z = gyroConverted.Z;
                return new Attitude(gyroConverted.X, gyroConverted.Y, z);
            }
            else
            {
                return gyroConverted;
            }
        }

        /// <summary>
        /// Copies the blended attitude, position, velocity and status into mobileStatus; it relies
        /// on Update having filled GyroIntegratedAttitude and its matrix.
        /// </summary>
        public void UpdateMobileStatus(MobileStatus mobileStatus, Vector3 refPositionOffset)
        {
            mobileStatus.Heading = (float)this.GyroIntegratedAttitude.Z;
            mobileStatus.Angle = this.GyroIntegratedAttitude;

            // The antenna offset relative to the requested reference point is rotated into world
            // axes by the current attitude matrix.
            Vector3 positionOffset = this.GyroIntegratedAttitudeMatrix * (this.GnssAntennaPosFromRefPoint - refPositionOffset);

            mobileStatus.Position = this.CalculatedGnssProperties.UtmPoint - positionOffset;
            // Speed is applied along body Y (forward) and rotated into world axes.
            mobileStatus.Velocity = this.GyroIntegratedAttitudeMatrix * new Vector3(0, this.CalculatedGnssProperties.SingleAntennaVelocity, 0);            
            mobileStatus.IsActive = this.CalculatedGnssProperties.PositionStatus.IsActive;

            try
            {
                // If the conversion of the stored GNSS status throws, NoConnection is reported
                // instead.
                mobileStatus.GnssStatus = (GnssProperties.GnssStatusEnum)this.CalculatedGnssProperties.GnssStatus;
            }
            catch
            {
                mobileStatus.GnssStatus = GnssProperties.GnssStatusEnum.NoConnection;
            }
            mobileStatus.Direction = this.Direction;
        }

        /// <summary>
        /// Extrapolates the last blended attitude and position by forecastTime using the calibrated
        /// gyro rate and the current speed, to cover delay between measurement and use.
        /// </summary>
        public void EstimatePositionAndAttitude(double forecastTime, out float heading, out float roll, out float pitch, out Vector3 positionOffset)
        {
            // 前回の受信時点のシングルアンテナの姿勢を取得
            heading = (float)this.GyroIntegratedAttitude.Z;
            // Roll comes from the Y component and pitch from X, matching how Update builds the
            // attitude.
            roll = (float)this.GyroIntegratedAttitude.Y;
            pitch = (float)this.GyroIntegratedAttitude.X;

            // 作業機切り換えverでは同じGnss1センサーからの値は Gnss1Properties をそのまま使う

            // 受信タイミングで位置/姿勢データがないので
            // 予測時間の間のＧｙｒｏ積分値を加算する
            // 加算ヨー角
            Attitude accumAttitude = forecastTime * this.ImuGyroCalibrated;

            // ヨー角補正
            heading += (float)accumAttitude.Z;

            // Wraps into -180..180: 350 becomes -10, and -200 becomes 160.
            heading = heading % 360;
            if (180 < Math.Abs(heading))
            {
                heading = heading + (-1 * Math.Sign(heading) * 360);
            }


            // ローロー角補正
            roll = roll % 360;
            if (180 < Math.Abs(roll))
            {
                roll = roll + (-1 * Math.Sign(roll) * 360);
            }

            // ピッチ角補正
            pitch = pitch % 360;
            if (180 < Math.Abs(pitch))
            {
                pitch = pitch + (-1 * Math.Sign(pitch) * 360);
            }


            // 加算マトリックス
            Attitude forecastAttitude = new Attitude(pitch, roll, heading);
            // The matrix of the extrapolated attitude is used below to rotate the velocity at the
            // end of the forecast span.
            Matrix3 mForecastAttitude = forecastAttitude.MatrixZyx;

            // 車体速度を取得
            float v = this.Gnss1Properties.SingleAntennaVelocity;

            Vector3 v1;
            // Backward negates the speed; Neutral and any other value keep it positive.
            switch (this.Direction)
            {
                // 中立時の場合
                case MobileStatus.DirectionEnum.Neutral:
                    v1 = new Vector3(0, v, 0);
                    break;

                // 前進時の場合
                case MobileStatus.DirectionEnum.Forward:
                    v1 = new Vector3(0, v, 0);
                    break;

                // 後退時の場合
                case MobileStatus.DirectionEnum.Backward:
                    v1 = new Vector3(0, -1 * v, 0);
                    break;

                // デフォルト（通常はくることはないはず）
                default:
                    v1 = new Vector3(0, v, 0);
                    break;
            }

            // A 1:2 weighted mean of the velocity rotated by the current and by the extrapolated
            // attitude, which approximates the average direction over the forecast span.
            Vector3 v3 = (this.GyroIntegratedAttitudeMatrix * v1 + mForecastAttitude * v1 * 2.0) / 3.0;

            // 遅延時間を補正
            positionOffset = v3 * forecastTime;
        }

        /// <summary>
        /// Periodic fusion step: smooths IMU values, tracks gyro drift while stationary, blends
        /// heading sources and sets Direction; elapsedTime is in the same milliseconds as the
        /// filter base times.
        /// </summary>
        public virtual void Update(ulong elapsedTime)
        {
            // With elapsed 0 and a zero ratio, the blend factors would be 0/0, so a zero interval
            // is skipped entirely.
            if (elapsedTime == 0) { return; }

            // Accelerometer smoothing runs first so ImuRoll and ImuPitch are current when the
            // attitude is assembled below.
            this.UpdateAccel(elapsedTime);

            // ============================================================================
            // ジャイロ積分値算出
            // ============================================================================
            // ImuGyroRawFiltered: センサー生データフィルタリング後を、配置角度反映後を取得
            Attitude imuGyroRawFiltered = ImuGyroRawFiltered;

            // Gyro
            // ジャイロのローパスフィルタ算出
            // this.ImuGyro: 配置角度反映後のジャイロ値を格納
            Attitude a1 = imuGyroRawFiltered - this.ImuGyro;
            // With ratio 0.5 the span is 500 ms, so 100 ms elapsed gives a factor of 0.2; when
            // elapsed exceeds the span the factor is 1.
            double factor1 = (double)(elapsedTime) / Math.Max(this.ImuGyroLowPassFilterRatio * GyroLowPassFilterBaseTime, elapsedTime);
            this.ImuGyro = this.ImuGyro + (a1 * factor1);            

            // 条件にかかわらず、ジャイロ積分前の瞬間的なｙａｗを何らかの形で処理する必要がある。
            // ステアリング系の不具合等についてトレースするケースを想定して。
            Attitude a2 = imuGyroRawFiltered - this.ImuGyroLowPass;
            // Fixed 10% blend per call, regardless of elapsed time.
            this.ImuGyroLowPass = this.ImuGyroLowPass + (a2 * ImuGyroLowPassRatio);
            
            

            // シングルアンテナとマルチアンテナとのヨー角速度の差を監視
            // 全方位型作業機でオートパイロットが使えなくなった対策
            if (this.MultiAntennaGyroZLowPass.Valid == true)
            {
                // Drift is learned only while Neutral, when any difference between IMU and
                // multi-antenna yaw rates is treated as drift.
                if(this.Direction == MobileStatus.DirectionEnum.Neutral)
                { 
                    // 90度ディザ発振対策で少し時定数を長くした
                    this.GyroZDriftAutoCalLowPass.SetNewValue(
                        this.ImuGyroLowPass.Z - this.MultiAntennaGyroZLowPass.FilteredValue);

                    // ドリフト変動が少ない状態が続いた回数を数える
                    if (this.GyroZDriftAutoCalLowPass.Valiance < GyroZDriftAutoCalValianceThreshold)
                    {
                        // The count grows only on consecutive low-variance calls and restarts from
                        // zero after any noisy one.
                        GyroDriftZDetectCount++;
                    }
                    else
                    {
                        // 変動しているようなら0にリセット
                        GyroDriftZDetectCount = 0;
                    }

                }
            }

            // IMUのDeviceTimeStamp と マルチアンテナ相対位置受信の差分（経過時間）を用いて補正積分値を取得する
            double xTs = ((double)this.ImuTimeStamp - (double)RelativePositionReceivedTimeStamp) / 1000;
            // xTs is the IMU sample's age after the last RELPOSNED frame, in seconds.
            Attitude corrected;
            // Only a sample between 0 and 0.4 s after the relative position is used; outside that
            // window no correction is applied.
            if (0 < xTs && xTs < 0.4)
            {
                // The drift accumulated over the sample age is removed from the integral, e.g.
                // drift 0.5 and age 0.2 s take 0.1 off.
                corrected = ImuGyroIntegralRawFiltered - xTs * ImuGyroDrift;
            }
            else
            {
                corrected = Attitude.Zero;
            }

            // Gnss で算出したプロパティを更新
            double lastSingleAntennaHeading = (this.Gnss1Properties.SingleAntennaHeading == null ? 0 : (float)this.Gnss1Properties.SingleAntennaHeading);
            // A missing heading is treated as 0 on either side of the difference.
            double lastCalculatedHeading = (this.CalculatedGnssProperties.SingleAntennaHeading == null ? 0 : (float)this.CalculatedGnssProperties.SingleAntennaHeading);
            double headingDiff = lastSingleAntennaHeading - lastCalculatedHeading;
            // Wraps the difference into -180..180: last 10 and blended 350 give -340, which
            // becomes 20.
            headingDiff = (headingDiff + 360) % 360;
            headingDiff = (180 < headingDiff ? headingDiff - 360 : headingDiff);

            // センサーで算出した方位角をBlend
            double factor2 = (double)elapsedTime / Math.Max(this.SingleAntennaHeadingLowPassFilterRatio * HeadingLowPassFilterBaseTime, elapsedTime);
            // The blended heading moves a fraction of the difference per call; with the default
            // 1000 ms span and 50 ms elapsed, 20 degrees of difference move it by 1 degree.
            double head = lastCalculatedHeading + (headingDiff * factor2);

            
            // Null means the multi-antenna path is unavailable, and the blended single-antenna
            // heading is used instead.
            double? multiSensorHeading = null;
            float imuRoll = ImuRoll;
            float imuPitch = ImuPitch;

            // A RELPOSNED frame older than 1500 ms drops the multi-antenna heading until the next
            // frame arrives.
            if (this.UbxNavRelposNedMessage.CheckTimeout(1500) == true)
            {
                this.MultiAntennaHeading = null;
            }

            if (this.MultiAntennaHeading != null)
            {
                // The heading is advanced by the drift-corrected gyro integral and then by the
                // antenna heading offset.
                multiSensorHeading = this.MultiAntennaHeading + corrected.Z;
                multiSensorHeading = multiSensorHeading + (float)GnssAntennaAttitudeOffset.Z;
                // Same -180..180 wrap as the forecast code; for example 190 becomes -170.
                multiSensorHeading = multiSensorHeading % 360;
                if (180 < Math.Abs(multiSensorHeading.Value))
                {
                    multiSensorHeading = multiSensorHeading + (-1 * Math.Sign(multiSensorHeading.Value) * 360);
                }
                
                // Roll and pitch offsets are added only on the multi-antenna path; otherwise the
                // raw IMU roll and pitch are used.
                imuRoll = imuRoll + (float)GnssAntennaAttitudeOffset.Y;
                imuRoll = imuRoll % 360;
                if (180 < Math.Abs(imuRoll))
                {
                    imuRoll = imuRoll + (-1 * Math.Sign(imuRoll) * 360);
                }

                imuPitch = imuPitch + (float)GnssAntennaAttitudeOffset.X;
                imuPitch = imuPitch % 360;
                if (180 < Math.Abs(imuPitch))
                {
                    imuPitch = imuPitch + (-1 * Math.Sign(imuPitch) * 360);
                }
            }


            // Multi-antenna heading takes precedence; otherwise the single-antenna blend is used.
            double integratedHead = (multiSensorHeading == null ? head : (double)multiSensorHeading); ;

            // GNSSセンサーのヘッディングとIMUで算出した値でヘディング値をブレンド
            Attitude integratedAttitude = new Attitude(imuPitch, imuRoll, integratedHead);
            Matrix3 integratedAttitudeMatrix = integratedAttitude.MatrixZyx;

            // Stored together so later readers see the attitude and its matrix from the same call.
            this.GyroIntegratedAttitude = integratedAttitude;
            this.GyroIntegratedAttitudeMatrix = integratedAttitudeMatrix;

            // 車体速度を取得
            float v = this.Gnss1Properties.SingleAntennaVelocity;

            // GNSSプロパティーの更新
            this.GnssPropertiesSource.UpdateWith(this.Gnss1Properties);
            // The single-antenna blend, speed, multi-antenna heading and adjusted roll and pitch
            // are written into the calculated properties in one call.
            this.CalculatedGnssProperties.UpdateWith(
                    this.GnssPropertiesSource,
                    (float)head,
                    v,
                    (float?)multiSensorHeading,
                    imuRoll,
                    imuPitch);

            
            // 各種条件より進行方向を判定新（組込みからの移植）
            MobileStatus.DirectionEnum tmpDirection = MobileStatus.DirectionEnum.Forward;
            // Without a multi-antenna heading, Direction is always Forward, even when stationary.
            if (this.CalculatedGnssProperties.MultiAntennaHeading != null)
            {
                if (this.CalculatedGnssProperties.SingleAntennaHeading != null)
                {
                    // Comparing multi- and single-antenna headings tells travel direction: 10 and
                    // 200 differ by -190, wrapped to 170, beyond 90, so Backward.
                    float headingDiff2 = (float)this.CalculatedGnssProperties.MultiAntennaHeading - (float)this.CalculatedGnssProperties.SingleAntennaHeading;
                    headingDiff2 = (headingDiff2 + 360) % 360;
                    headingDiff2 = (180 < headingDiff2 ? headingDiff2 - 360 : headingDiff2);

                    if (v < VehicleStoppedVelocityThreshold)
                    {
                        tmpDirection = MobileStatus.DirectionEnum.Neutral;
                    }
                    else if (Math.Abs(headingDiff2) <= 90)
                    {
                        tmpDirection = MobileStatus.DirectionEnum.Forward;
                    }
                    else
                    {
                        tmpDirection = MobileStatus.DirectionEnum.Backward;
                    }
                }
                else
                {
                    // With no single-antenna heading, only speed decides between Neutral and
                    // Forward.
                    if (v < VehicleStoppedVelocityThreshold)
                    {
                        tmpDirection = MobileStatus.DirectionEnum.Neutral;
                    }
                    else
                    {
                        tmpDirection = MobileStatus.DirectionEnum.Forward;
                    }                
                }
            }
            // Set once at the end so readers never see an intermediate direction.
            this.Direction = tmpDirection;
        }

        /// <summary>
        /// Smooths the accelerometer matrix and vector with one shared factor and derives roll and
        /// pitch from the smoothed vector.
        /// </summary>
        public void UpdateAccel(ulong elapsedTime)
        {
            Matrix3 a5 = ImuAccelRawFilteredMatrix - ImuAccelMatrix;
            // With the default ratio 0, the span is 0 and the factor is 1, so the smoothed values
            // equal the newest converted input.
            double factor3 = (double)elapsedTime / Math.Max(ImuAccelLowPassFilterRatio * AccelLowPassFilterBaseTime, elapsedTime);
            ImuAccelMatrix = ImuAccelMatrix + (a5 * factor3);

            // Convert
            Vector3 v4 = this.ImuMountingAttitudeMatrix * this.ImuDimensionConv.DimensionConversionMatrix * ImuAccelRaw;
            // The raw reading is mapped through the device-axis conversion and the mounting matrix
            // before being blended into ImuAccel.
            Vector3 a6 = v4 - ImuAccel;
            ImuAccel = ImuAccel + (a6 * factor3);

            // Angles come from gravity components in degrees: (0,0,1) gives roll 0 and pitch 0,
            // and (0,1,1) gives pitch 45.
            this.ImuRoll = (float)(Math.Atan2(-this.ImuAccel.X, this.ImuAccel.Z) * 57.29577951308232);
            this.ImuPitch = (float)(Math.Atan2(this.ImuAccel.Y, this.ImuAccel.Z) * 57.29577951308232);
        }
    }
}
