/*
 * Keeps the vehicle state for a navigation device. Decoded bus messages enter through
 * HandleMessage and are sorted by type and source address into long-lived message objects and
 * per-receiver GnssProperties. IMU samples among them are rotated into the mounting frame to give
 * filtered acceleration, roll, pitch and gyro rates. Update, called with the elapsed milliseconds,
 * blends those rates with the single-antenna heading derived from position changes and the
 * multi-antenna heading into GyroIntegratedAttitude, refreshes CalculatedGnssProperties and picks
 * the driving direction. UpdateMobileStatus, CalcPositionOffset and EstimatePositionAndAttitude
 * then read that shared state, so their results reflect the messages handled before the last
 * Update.
 */
using System;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Navigation;
using Aid.Utility;
using KalmanDemo;

namespace Aid.AgriBusCore;

public class AgriBusCore : AgriBusNavi.IPositionAndAttitudeHandler
{
    /// <summary>
    /// Serial-number prefixes that DeviceType matches against the start of the device-info serial
    /// number; the first one is tested first.
    /// </summary>
    public const string                     SerialNumberHeaderGPlus                             = "AGBGP-SN-";
    public const string                     SerialNumberHeaderSgd                               = "SGDUN-SN-";
    /// <summary>
    /// Default for SingleAntennaHeadingLowPassFilterRatio; Update scales it by speed and then by
    /// HeadingLowPassFilterBaseTime to get a time constant in milliseconds.
    /// </summary>
    public const double                     DefaultSingleAntennaHeadingLowPassFilterRatio       = 0.5;
    public const double                     DefaultImuAccelLowPassFilterRatio                   = 0.0;
    public const double                     DefaultImuGyroLowPassFilterRatio                    = 0.0;
    /// <summary>
    /// Base times in milliseconds. Each filter step uses factor = elapsed / max(ratio * base,
    /// elapsed), so a ratio of 0 gives factor 1 (no smoothing) and larger ratios give slower
    /// tracking.
    /// </summary>
    private const double                    HeadingLowPassFilterBaseTime                        = 2000.0;
    private const double                    AccelLowPassFilterBaseTime                          = 1000.0;
    /// <summary>
    /// The accelerometer filter does not measure real elapsed time; it always assumes 100 ms per
    /// sample when computing its blend factor.
    /// </summary>
    private const double                    AccelLowPassFilterElapsedTime                       = 100.0;
    private const double                    GyroLowPassFilterBaseTime                           = 1000.0;
    /// <summary>
    /// Speed threshold, in the units of GnssProperties.SingleAntennaVelocity, below which the
    /// vehicle counts as stopped; Update also applies it with a ±0.01 hysteresis.
    /// </summary>
    public const float                      VehicleStoppedVelocityThreshold                     = 0.0277f;
    private const float                     UbloxF9pHeadingErrorVelocityThreshold               = 0.1f;
    public const double                     ImuGyroLowPassRatio                                 = 0.1;
    /// <summary>
    /// Matches any sentence beginning with "$G", one talker character, then "GGA,", so both GP and
    /// GN talkers are accepted.
    /// </summary>
    private const string                    RegexPatternNmeaGxGGA                               = @"^\$G.GGA,";          // "$GPGGA, $GNGGA", etc
    /// <summary>
    /// Used by CompressionFilter on each accelerometer axis: changes up to 0.01 pass unchanged and
    /// only 1 percent of any excess beyond that is kept.
    /// </summary>
    private const double                    DefaultImuAccelCompressionFilterThreshold           = 0.01f;
    private const double                    DefaultImuAccelCompressionFilterRatio               = 0.01f;


    /// <summary>
    /// Passed to ImuGyroZFilter.Reset in the constructor, in this order.
    /// </summary>
    private const double                    ImuGyroZFilterQX                                    = 4.0, ImuGyroZFilterQV = 8.0, ImuGyroZFilterR = 20.0, ImuGyroZFilterPD = 0.0, ImuGyroZFilterIX = 0.0;

    /// <summary>
    /// Blend ratio for the multi-antenna yaw rate; the auto-calibration filter and its variance
    /// limit follow.
    /// </summary>
    private const double                    MultiAntennaGyroZLowPassRatio                       = 0.02;
    private const double                    GyroZDriftAutoCalLowPassRatio                       = 0.05;
    private const double                    GyroZDriftAutoCalValianceThreshold                  = 0.01;
    private const int                       GyroDriftZDetectCountThreshold                      = 200;
    private const double                    GyroZDriftDetectThreshold                           = 0.1;

    /// <summary>
    /// IMU-device time of the last relative-position (RELPOSNED) message. Update subtracts it from
    /// ImuTimeStamp to decide whether the gyro integral may correct the heading. It is volatile so
    /// a read in Update sees the latest value written during message handling, even if they run on
    /// different threads.
    /// </summary>
    private volatile UInt32                 RelativePositionReceivedTimeStamp;


    /// <summary>
    /// Stays null until the first GPlusDeviceInfo message; the getters below use null to mean "no
    /// device information yet".
    /// </summary>
    protected        GPlusDeviceInfoValueMessage    GPlusDeviceInfoValueMessage;
    protected        AgriBusNavi.ImuMountingFaceEnum MountingFace { get; set; }
    protected        AgriBusNavi.ImuDeviceFaceEnum   DeviceFace { get; set; }
    /// <summary>
    /// UTM point where the position-based single-antenna heading was last recomputed; null until
    /// Update first sees a single-antenna heading.
    /// </summary>
    private          UtmPoint?              LastPositionForSingleAntennaHeading { get; set; }
    /// <summary>
    /// Heading derived by Update from horizontal position movement. Between position steps it is
    /// advanced with the calibrated gyro Z rate.
    /// </summary>
    public           double                 SingleAntennaHeadingFromPosition { get; set; }
    /// <summary>
    /// Previous result of the moving test in Update, kept so the stopped/moving threshold can have
    /// hysteresis.
    /// </summary>
    private          bool                   IsMoving { get; set; }
    public           GnssMblStatusEnum      HeadingStatus { get; private set; }
    /// <summary>
    /// Last multi-antenna heading after grid convergence has been applied. Null when the latest
    /// relative-position message had no heading, or when Update finds no such message available.
    /// </summary>
    public           float?                 MultiAntennaHeading { get; private set; }
    /// <summary>
    /// Yaw rate computed from two consecutive multi-antenna headings; null when either heading or a
    /// positive time step was missing.
    /// </summary>
    public           float?                 MultiAntennaGyroZ { get; private set; }
    protected        FWUpdateStatusMessage  LastFWUpdateStatusMessage { get; set; }
    public           Attitude               MountingAttitude { get; set; }
    /// <summary>
    /// Device timestamp of the latest IMU sample from any source. Both elapsed-time differences and
    /// the relative-position age in Update are measured against it.
    /// </summary>
    public           UInt32                 ImuTimeStamp { get; private set; }
    public           Attitude               ImuGyroRaw { get; private set; }
    public           Attitude               ImuGyroRawConverted { get; private set; }
    public           Attitude               ImuGyroRawFiltered { get; private set; }
    public           Attitude               ImuGyro { get; private set; }
    public           Attitude               ImuGyroIntegralRaw { get; private set; }
    public           Attitude               ImuGyroIntegralRawConverted { get; private set; }
    public           Attitude               ImuGyroIntegralRawFiltered { get; private set; }
    private          int                    GyroDriftZDetectCount { get; set; } = 0;
    public           Attitude               ImuGyroDrift { get; set; }
    /// <summary>
    /// Smoothed gyro rate minus the stored drift. Update uses it to advance the position-based
    /// heading, and EstimatePositionAndAttitude uses it to extrapolate heading.
    /// </summary>
    public           Attitude               ImuGyroCalibrated      => ImuGyro - ImuGyroDrift;
    /// <summary>
    /// Fixed-ratio smoothing of the gyro rate (10 percent of the gap per Update call); it feeds the
    /// drift auto-calibration comparison.
    /// </summary>
    public           Attitude               ImuGyroLowPass { get; private set; }
    public           float                  ImuRoll { get; private set; }
    public           float                  ImuPitch { get; private set; }
    public           double                 ImuAccelLowPassFilterRatio { get; set; }
    public           double                 ImuGyroLowPassFilterRatio { get; set; }
    /// <summary>
    /// Fused attitude: X is pitch, Y is roll, Z is heading in degrees. Z comes from the
    /// multi-antenna heading when one is present, otherwise from the filtered single-antenna
    /// heading.
    /// </summary>
    public           Attitude               GyroIntegratedAttitude { get; private set; }
    public           Matrix3                GyroIntegratedAttitudeMatrix { get; private set; }
    /// <summary>
    /// Driving direction chosen at the end of each Update; it also gates drift calibration and sets
    /// the velocity sign in EstimatePositionAndAttitude.
    /// </summary>
    public           MobileStatus.DirectionEnum Direction { get; private set; }
    public           bool                       MamSteerActivated { get; set; }
    public           AgriBusNavi.ImuSourceEnum  ImuSource { get; set; } = AgriBusNavi.ImuSourceEnum.ExternalGnss;
    public           bool                       IsInBootloaderMode
    {
        get
        {
            // False both when no device info has arrived and when the device reports it is not in
            // bootloader mode.
            if(GPlusDeviceInfoValueMessage != null && GPlusDeviceInfoValueMessage.IsInBootloaderMode)
            {
                return true;
            }
            return false;
        }
    }
    public           Utility.Version        BootLoaderVersion
    {
        get
        {
            // Null until the device info message has been received.
            if(GPlusDeviceInfoValueMessage == null)
            {
                return null;
            }
            return new Utility.Version(GPlusDeviceInfoValueMessage.BootLoaderVersion);
        }
    }
    public           Utility.Version        FirmwareVersion
    {
        get
        {
            // Null until the device info message has been received.
            if(GPlusDeviceInfoValueMessage == null)
            {
                return null;
            }
            return new Utility.Version(GPlusDeviceInfoValueMessage.FirmwareVersion);
        }
    }
    public           DeviceTypeEnum         DeviceType
    {
        get
        {
            // Without device info the type cannot be told, so NotAvailable is returned, as for any
            // unknown serial prefix.
            if(GPlusDeviceInfoValueMessage == null)
            {
                return DeviceTypeEnum.NotAvailable;
            }
            // Only the serial-number prefix decides the type. This getter never returns members
            // other than GPlus, Sgd and NotAvailable.
            if(GPlusDeviceInfoValueMessage.SerialNumber.StartsWith(SerialNumberHeaderGPlus))
            {
                return DeviceTypeEnum.GPlus;
            }
            if(GPlusDeviceInfoValueMessage.SerialNumber.StartsWith(SerialNumberHeaderSgd))
            {
                return DeviceTypeEnum.Sgd;
            }
            return DeviceTypeEnum.NotAvailable;
        }
    }
    public           bool                   UseGeoMagHeading { get; set; }
    public           float                  MagOffset { get; set; }
    public           bool                   Activated { get; protected set; }
    public           bool                   IsFlashUpdating { get; protected set; }


    /// <summary>
    /// Decoder whose preamble constants HandleSerialDataMessage uses to tell NMEA text from binary
    /// receiver frames.
    /// </summary>
    protected        MessageDecoder         MessageDecoder { get; } = new MessageDecoder();
    /// <summary>
    /// Receives every two-byte ACK payload seen in HandleGPlusMessage.
    /// </summary>
    protected        AckMessageQueue        AckMessageQueue { get; } = new AckMessageQueue();
    protected        ImuDimensionConverter  ImuDimensionConv { get; } = new ImuDimensionConverter();
    /// <summary>
    /// Fused GNSS state written at the end of each Update from GnssPropertiesSource plus the
    /// computed headings, roll and pitch. The next Update reads its single-antenna heading as the
    /// value its low-pass starts from.
    /// </summary>
    public           GnssProperties         CalculatedGnssProperties { get; } = new GnssProperties();
    /// <summary>
    /// Snapshot of Gnss1Properties taken in Update just before CalculatedGnssProperties is
    /// refreshed.
    /// </summary>
    public           GnssProperties         GnssPropertiesSource { get; } = new GnssProperties();
    /// <summary>
    /// Per-receiver state written by message handling; it is selected from the message's source
    /// address, Gnss1 or Gnss2.
    /// </summary>
    protected        GnssProperties         Gnss1Properties { get; } = new GnssProperties();
    protected        GnssProperties         Gnss2Properties { get; } = new GnssProperties();
    protected        UbxNavSatMessage       Gnss1UbxNavSatMessage { get; } = new UbxNavSatMessage();
    protected        UbxNavSatMessage       Gnss2UbxNavSatMessage { get; } = new UbxNavSatMessage();
    public           LowPassFilter          MultiAntennaGyroZLowPass { get; } = new LowPassFilter();
    protected        DigitalInDataMessage   DigitalInDataMessage { get; } = new DigitalInDataMessage();
    /// <summary>
    /// One entry per digital input. Bit 0 holds the last seen level and bit 1 is set when that
    /// level changes; the handling loop only sets bit 1 and never clears it.
    /// </summary>
    protected        Int32[]                DigitalInSWState { get; set; } = new Int32[8];
    private          ImuDataMessage         ImuDataMessage { get; } = new ImuDataMessage();
    private          ImuDataNewMessage      ImuDataNewMessage { get; } = new ImuDataNewMessage();
    protected        FWUpdateStatusMessage  FWUpdateStatusMessage { get; } = new FWUpdateStatusMessage();
    public           SarInfoMessage         SarInfoMessage { get; } = new SarInfoMessage();
    public           double                 SingleAntennaHeadingLowPassFilterRatio { get; set; } = DefaultSingleAntennaHeadingLowPassFilterRatio;
    public           double                 ImuAccelCompressionFilterRatio { get; set; } = DefaultImuAccelCompressionFilterRatio;
    /// <summary>
    /// Rotation built from MountingAttitude on every IMU sample; it is applied by conjugation to
    /// both the accelerometer and gyro data.
    /// </summary>
    public           Matrix3                ImuMountingAttitudeMatrix { get; private set; } = Matrix3.Identity;
    public           Vector3                ImuAccelRaw { get; private set; } = Vector3.Zero;
    public           Vector3                ImuAccelRawConverted { get; private set; } = Vector3.Zero;
    /// <summary>
    /// Gravity direction frame after mounting conversion. Its third column is the normalized
    /// acceleration.
    /// </summary>
    public           Matrix3                ImuAccelRawConvertedMatrix { get; private set; } = Matrix3.Identity;
    public           Vector3                ImuAccelRawFiltered { get; private set; } = Vector3.Zero;
    public           Matrix3                ImuAccelRawFilteredMatrix { get; private set; } = Matrix3.Identity;
    public           Vector3                ImuAccel { get; private set; } = Vector3.Zero;
    /// <summary>
    /// Low-passed copy of the gravity frame matrix, blended entry by entry in UpdateAttitude.
    /// </summary>
    public           Matrix3                ImuAccelMatrix { get; private set; } = Matrix3.Identity;
    private          Vector3                ImuAccelIntegralRaw { get; set; } = Vector3.Zero;
    private          LowPassFilter          GyroZDriftAutoCalLowPass { get; } = new LowPassFilter();
    private          Kalman1D               ImuGyroZFilter { get; } = new Kalman1D();
    protected        UbxNavPvtMessage       Gnss1UbxNavPvtMessage { get; } = new UbxNavPvtMessage();
    protected        UbxNavPvtMessage       Gnss2UbxNavPvtMessage { get; } = new UbxNavPvtMessage();
    protected        UbxNavHpposLlhMessage  UbxNavHpposLlhMessage { get; } = new UbxNavHpposLlhMessage();
    protected        UbxNavRelposNedMessage UbxNavRelposNedMessage { get; } = new UbxNavRelposNedMessage();
    protected        UbxNavVelNedMessage    UbxNavVelNedMessage { get; } = new UbxNavVelNedMessage();
    protected        CanDataMessage         CanDataMessage { get; } = new CanDataMessage();
    protected        AutoDriveSteerStatusMessage AutoDriveSteerStatus { get; } = new AutoDriveSteerStatusMessage();
    public           AutoDriveSteerCommandMessage AutoDriveSteerCommmnd { get; } = new AutoDriveSteerCommandMessage();
    public           AutoDriveSpeedAndDirectionCommandMessage AutoDriveSpeedAndDirectionCommand { get; } = new AutoDriveSpeedAndDirectionCommandMessage();
    public           AutoDriveHitchAndPtoCommandMessage AutoDriveHitchAndPtoCommand { get; } = new AutoDriveHitchAndPtoCommandMessage();
    protected        AutoDriveSteerSwitchMessage AutoDriveSteerSwitchMessage { get; } = new AutoDriveSteerSwitchMessage();
    public           AutoSteerMotorCommandMessage AutoSteerMotorCommand { get; } = new AutoSteerMotorCommandMessage();
    protected        AutoSteerMotorStatusMessage AutoSteerMotorStatus { get; } = new AutoSteerMotorStatusMessage();
    public           HxgnSteerStatusMessage HxgnSteerStatus { get; } = new HxgnSteerStatusMessage();
    protected        HxgnEncoderPositionFeedbackMessage HxgnEncoderPositionFeedback { get; } = new HxgnEncoderPositionFeedbackMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.AutoDrive);
    public           HxgnSafetyFeedbackMessage HxgnSafetyFeedbackMessage { get; } = new HxgnSafetyFeedbackMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.AutoDrive);
    public           MamSteerCommandMessage MamSteerCommmnd { get; } = new MamSteerCommandMessage(MessageFunctionEnum.Command, AddressEnum.Mam, AddressEnum.App);
    public           MamRobotCommandMessage MamRobotCommmnd { get; } = new MamRobotCommandMessage(MessageFunctionEnum.Command, AddressEnum.Mam, AddressEnum.App);
    public           MamSteerStatusMessage MamSteerStatus { get; } = new MamSteerStatusMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Mam);
    protected        ModemStatusMessage     ModemStatus { get; } = new ModemStatusMessage();
    public           NtripClientStatusMessage NtripClientStatus { get; } = new NtripClientStatusMessage();
    public           DeviceAuthenticationMessage DeviceAuthentication { get; } = new DeviceAuthenticationMessage();
    public           KeyaSteerStatusMessage KeyaSteerStatus { get; } = new KeyaSteerStatusMessage();
    protected        FwVersionMessage       FwVersionEsp { get; } = new FwVersionMessage();
    protected        FwVersionMessage       FwVersionNxp { get; } = new FwVersionMessage();
    protected        RtkModeMessage         RtkModeMessage { get; } = new RtkModeMessage();
    public           GnssCorrectionSettingsMessage GnssCorrectionSettingsMessage { get; } = new GnssCorrectionSettingsMessage(MessageFunctionEnum.Value);
    private          AckMessage             AckMessage { get; } = new AckMessage();
    public           Vector3                GnssAntennaPosFromRefPoint { get; set; } = Vector3.Zero;
    public           Attitude               GnssAntennaAttitudeOffset { get; set; } = Attitude.Zero;
    public           Aid.IsoNetwork.IsoNetworkProxy IsoNetworkProxy { get; } = new Aid.IsoNetwork.IsoNetworkProxy();
    public           IsoWSMessage           IsoWSMessageRx { get; } = new IsoWSMessage();
    public           IsoWSMessage           IsoWSMessageTx { get; } = new IsoWSMessage();
    public           IsoWSFragmentMessage   IsoWSFragmentMessageRx { get; } = new IsoWSFragmentMessage();



    /// <summary>
    /// Sets the fixed blend ratios of the two yaw-rate low-pass filters and initializes the Kalman
    /// filter for gyro Z.
    /// </summary>
    public AgriBusCore()
    {
        MultiAntennaGyroZLowPass.Ratio = MultiAntennaGyroZLowPassRatio;
        GyroZDriftAutoCalLowPass.Ratio = GyroZDriftAutoCalLowPassRatio;

        ImuGyroZFilter.Reset(ImuGyroZFilterQX, ImuGyroZFilterQV, ImuGyroZFilterR, ImuGyroZFilterPD, ImuGyroZFilterIX);
    }



    /// <summary>
    /// Entry point for decoded messages. Bus messages go to HandleGPlusMessage; NMEA sentences are
    /// always booked against the first receiver, and any other message type is ignored.
    /// </summary>
    public void HandleMessage(IBinaryMessage msg)
    {
        if(msg is AgriBusMessage agriBusMessage)
        {
            HandleGPlusMessage(agriBusMessage);
        }
        else if(msg is Aid.Messages.Nmea.Nmea0183Message nmeaMessage)
        {
            HandleNmeaMessage(nmeaMessage, Gnss1Properties);
            return;
        }
        else
        {
            return;
        }
    }

    private void HandleGPlusMessage(AgriBusMessage gpmsg)
    {
        // ACK frames are consumed here and never reach the type switch below. Only a two-byte
        // payload is parsed and queued; the result switch takes no action for any result.
        if(gpmsg.MessageFunction == MessageFunctionEnum.Ack)
        {
            if(gpmsg.PayloadLength == 2)
            {
                AckMessage.OverWriteWith(gpmsg);
                AckMessageQueue.RegisterAckMessage(AckMessage);

                gpmsg = AckMessage;

                switch(AckMessage.Result)
                {
                    case AckMessage.ResultEnum.NoError             : break;
                    case AckMessage.ResultEnum.CrcError            : break;
                    case AckMessage.ResultEnum.MessageIDError      : break;
                    case AckMessage.ResultEnum.MessageTypeError    : break;
                    case AckMessage.ResultEnum.AddressError        : break;
                    case AckMessage.ResultEnum.CanError            : break;
                    case AckMessage.ResultEnum.StatusError         : break;
                    case AckMessage.ResultEnum.DataError           : break;
                    case AckMessage.ResultEnum.ProcessingError     : break;
                    case AckMessage.ResultEnum.NotAvailableError   : break;
                    case AckMessage.ResultEnum.InactivatedError    : break;
                }
            }
            return;
        }

        // Only messages from Gnss1 or Gnss2 get per-receiver targets. For any other source these
        // stay null, and the serial-data handlers check for null before writing.
        GnssProperties gnssProperties = null;
        UbxNavSatMessage gnssUbxNavSatMessage = null;
        UbxNavPvtMessage gnssUbxNavPvtMessage = null;
        switch(gpmsg.SourceAddress)
        {
            case AddressEnum.Gnss1 :
                gnssProperties = Gnss1Properties;
                gnssUbxNavSatMessage = Gnss1UbxNavSatMessage;
                gnssUbxNavPvtMessage = Gnss1UbxNavPvtMessage;
                break;
            case AddressEnum.Gnss2 :
                gnssProperties = Gnss2Properties;
                gnssUbxNavSatMessage = Gnss2UbxNavSatMessage;
                gnssUbxNavPvtMessage = Gnss2UbxNavPvtMessage;
                break;
        }

        switch(gpmsg.MessageType)
        {
            case MessageTypeEnum.DigitalInData :
                DigitalInDataMessage.OverWriteWith(gpmsg);
                // Edge detection per channel. For example, a stored value of 0 and a new level of
                // 1 gives 1 + 2 = 3. A later sample at level 1 leaves the 3 in place because bit 0
                // already matches. Channels are indexed 0 to NumOfChannels - 1 of the eight-entry
                // array.
                for(int i=0; i<DigitalInDataMessage.NumOfChannels; ++i)
                {
                    if((DigitalInSWState[i] & 0x01) != (DigitalInDataMessage.Data[i].State & 0x01))
                    {
                        DigitalInSWState[i] = (DigitalInDataMessage.Data[i].State & 0x01) + 0x02;
                    }
                }
                break;
            case MessageTypeEnum.GPlusDeviceInfo            :
                // Created lazily so the null checks in the device properties can tell "never
                // received" apart from received.
                if(GPlusDeviceInfoValueMessage == null)
                {
                    GPlusDeviceInfoValueMessage = new GPlusDeviceInfoValueMessage();
                }
                GPlusDeviceInfoValueMessage.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.GnssCorrectionServiceSettings :
                GnssCorrectionSettingsMessage.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.SerialData                 :
                HandleSerialDataMessage(gpmsg, gnssProperties, gnssUbxNavSatMessage, gnssUbxNavPvtMessage);
                break;
            case MessageTypeEnum.CanData                    :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                // The CAN frame is parsed once, then routed to at most one specific message by its
                // identifier.
                CanDataMessage.OverWriteWith(gpmsg);
                gpmsg = CanDataMessage;

                if(CanDataMessage.CanId == MamSteerStatus.CanId)
                {
                    MamSteerStatus.OverWriteWith(gpmsg);
                }
                else if(CanDataMessage.CanId == HxgnEncoderPositionFeedback.CanId && CanDataMessage.Data[0] == 0x3E)
                {
                    HxgnEncoderPositionFeedback.OverWriteWith(gpmsg);
                }
                else if((CanDataMessage.CanId & 0x00FFFFFF) == (HxgnSafetyFeedbackMessage.CanId & 0x00FFFFFF))
                {
                    HxgnSafetyFeedbackMessage.OverWriteWith(gpmsg);
                }
                break;
            case MessageTypeEnum.ImuData                    :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                // Previous timestamps are read before OverWriteWith replaces them. Unsigned
                // subtraction then gives the right step across counter rollover; for example, a
                // previous stamp of 4294967290 and a new one of 6 yield 12.
                uint prevDeviceTimeStamp = ImuDataMessage.DeviceTimeStamp;
                ulong prevTimeStamp = ImuDataMessage.TimeStamp;
                ImuDataMessage.OverWriteWith(gpmsg);
                ImuTimeStamp = ImuDataMessage.DeviceTimeStamp;
                uint devElapsedTimeDiff = ImuTimeStamp - prevDeviceTimeStamp;
                ulong elapsedTimeDiff = ImuDataMessage.TimeStamp - prevTimeStamp;

                // Must run before either conversion so that the face settings and mounting matrix
                // in use match the current MountingFace, DeviceFace and MountingAttitude.
                UpdateImuConversionSettings();

                ImuAccelRaw = ImuDataMessage.Accel;
                UpdateImuAccelRawToMountingAttitude();

                ImuGyroRaw = ImuDataMessage.Gyro;
                ImuGyroIntegralRaw = ImuDataMessage.GyroIntegral;
                UpdateImuGyroRawToMountingAttitude(devElapsedTimeDiff, elapsedTimeDiff);
                break;
            case MessageTypeEnum.ImuDataNew                 :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                // Same sequence as ImuData, except this message also carries an accelerometer
                // integral.
                uint prevDeviceTimeStampNew = ImuDataNewMessage.DeviceTimeStamp;
                ulong prevTimeStampNew = ImuDataNewMessage.TimeStamp;
                ImuDataNewMessage.OverWriteWith(gpmsg);
                ImuTimeStamp = ImuDataNewMessage.DeviceTimeStamp;
                uint devElapsedTimeDiffNew = ImuTimeStamp - prevDeviceTimeStampNew;
                ulong elapsedTimeDiffNew = ImuDataNewMessage.TimeStamp - prevTimeStampNew;

                UpdateImuConversionSettings();

                ImuAccelRaw = ImuDataNewMessage.Accel;
                ImuAccelIntegralRaw = ImuDataNewMessage.AccelIntegral;
                UpdateImuAccelRawToMountingAttitude();

                ImuGyroRaw = ImuDataNewMessage.Gyro;
                ImuGyroIntegralRaw = ImuDataNewMessage.GyroIntegral;
                UpdateImuGyroRawToMountingAttitude(devElapsedTimeDiffNew, elapsedTimeDiffNew);
                break;
            case MessageTypeEnum.FWUpdateStatus             :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                FWUpdateStatusMessage.OverWriteWith(gpmsg);
                // Remembers the latest firmware-update status message for the derived classes that
                // use it.
                LastFWUpdateStatusMessage = FWUpdateStatusMessage;
                break;
            case MessageTypeEnum.SarInfo                    :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }
                SarInfoMessage.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.AutoDriveSteerStatus       :
                if (gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                AutoDriveSteerStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.AutoDriveSteerSwitch       :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                AutoDriveSteerSwitchMessage.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.HxgnSteerStatus            :
                if (gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                HxgnSteerStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.KeyaSteerStatus            :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                KeyaSteerStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.AutoSteerMotorStatus       :
                if (gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                AutoSteerMotorStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.ModemStatus                :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                ModemStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.NtripClientStatus          :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }

                NtripClientStatus.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.DeviceAuthentication       :
                DeviceAuthentication.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.DeviceFwVersion            :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }
                // Firmware versions are told apart only by source address; a version message from
                // any other source is ignored.
                if(gpmsg.SourceAddress == AddressEnum.MCU1)
                {
                    FwVersionEsp.OverWriteWith(gpmsg);
                }
                else if(gpmsg.SourceAddress == AddressEnum.MCU2)
                {
                    FwVersionNxp.OverWriteWith(gpmsg);
                }
                break;
            case MessageTypeEnum.DeviceRtkMode              :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }
                RtkModeMessage.OverWriteWith(gpmsg);
                break;
            case MessageTypeEnum.IsoWSData                  :
                if(gpmsg.MessageFunction != MessageFunctionEnum.Value)
                {
                    break;
                }
                IsoWSMessageRx.OverWriteWith(gpmsg);
                // Every Value message is parsed, but only those from the ISO VT address are
                // forwarded to the VT server, with the payload cast to IsoMessage.
                if(gpmsg.SourceAddress == AddressEnum.IsoVT)
                {
                    IsoNetworkProxy.VTServer.HandleMessage((Aid.IsoNetwork.IsoMessage)IsoWSMessageRx.WsMessage);
                }
                break;
            case MessageTypeEnum.IsoWSDataFragment          :
                if(gpmsg.MessageFunction == MessageFunctionEnum.Value)
                {
                    IsoWSFragmentMessageRx.OverWriteWith(gpmsg);
                    if(gpmsg.SourceAddress == AddressEnum.IsoVT)
                    {
                        IsoNetworkProxy.VTServer.HandleMessage((Aid.IsoNetwork.IsoMessage)IsoWSFragmentMessageRx.WsMessage);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handles serial data by its first payload bytes: NMEA text keeps only GGA sentences per
    /// receiver, and binary frames are passed on to the NAV decoder. The payload needs at least two
    /// bytes for the header reads.
    /// </summary>
    private AgriBusMessage HandleSerialDataMessage(AgriBusMessage gpmsg, GnssProperties gnssProperties, UbxNavSatMessage satMessage, UbxNavPvtMessage pvtMessage)
    {
        if(gpmsg.MessageFunction == MessageFunctionEnum.Value)
        {
            byte header         = gpmsg.Payload[0];
            byte headerExtend   = gpmsg.Payload[1];

            if(header == MessageDecoder.NmeaPreamble)
            {
                // The whole payload is decoded as ASCII, so the stored GGA string is the full
                // payload as received.
                string serialString = System.Text.Encoding.ASCII.GetString(gpmsg.Payload);
                if(gnssProperties != null)
                {
                    if(System.Text.RegularExpressions.Regex.IsMatch(serialString, RegexPatternNmeaGxGGA) == true)
                    {
                        gnssProperties.LastGxggaMessage = serialString;
                        gnssProperties.GxggaMessageRxStatus.Update();
                    }
                }
            }
            else if(header == MessageDecoder.UbloxPreamble1 && headerExtend == MessageDecoder.UbloxPreamble2)
            {
                gpmsg = HandleSerialDataUbloxMessage(gpmsg, gnssProperties, satMessage, pvtMessage);
            }
        }
        return gpmsg;
    }

    /// <summary>
    /// Reads a binary frame laid out as two preamble bytes, class, id, then a little-endian payload
    /// length, and handles only class 0x01. Length is checked against each message's expected size
    /// before parsing, except for RELPOSNED and SAT. The method returns the typed message that was
    /// filled, or the input if none was.
    /// </summary>
    private AgriBusMessage HandleSerialDataUbloxMessage(AgriBusMessage gpmsg, GnssProperties gnssProperties, UbxNavSatMessage satMessage, UbxNavPvtMessage pvtMessage)
    {
        byte    classOfMessage      = gpmsg.Payload[2];
        // Little-endian 16-bit length: bytes 0x24 at index 4 and 0x01 at index 5 give 0x0124 =
        // 292.
        int     ubxPayloadLength    = (gpmsg.Payload[5] << 8) | (gpmsg.Payload[4]);
        if(classOfMessage == 0x01)
        {
            Aid.Messages.Ubx.UbloxMessage.UbxNAV id = (Aid.Messages.Ubx.UbloxMessage.UbxNAV)gpmsg.Payload[3];

            switch(id)
            {
                case Aid.Messages.Ubx.UbloxMessage.UbxNAV.PVT        :
                    if(ubxPayloadLength == UbxNavPvtMessage.UbxNavPvtMessagePayloadLength && pvtMessage != null)
                    {
                        pvtMessage.OverWriteWith(gpmsg);
                        gpmsg = pvtMessage;

                        // Only the first receiver updates satellite count, HDOP, the
                        // single-antenna heading and velocity, and fix status. The heading is
                        // corrected by the grid convergence at the last fused UTM point.
                        if(gnssProperties != null && pvtMessage.SourceAddress == AddressEnum.Gnss1)
                        {
                            float heading = (float)DirectionCalculator.AddGridConvergenceDegree(pvtMessage.Heading, CalculatedGnssProperties.UtmPoint);
                            gnssProperties.NumOfSats = pvtMessage.NumOfSats;
                            gnssProperties.Hdop = pvtMessage.Hdop;
                            gnssProperties.SingleAntennaHeading = heading;
                            gnssProperties.SingleAntennaVelocity = pvtMessage.Velocity;
                            gnssProperties.SingleAntennaHeadingAndVelocityStatus.Update();
                            gnssProperties.GnssStatus = pvtMessage.GnssStatus;
                        }
                    }
                    break;
                case Aid.Messages.Ubx.UbloxMessage.UbxNAV.HPPOSLLH   :
                    if(ubxPayloadLength == UbxNavHpposLlhMessage.UbxNavHpposLlhMessagePayloadLength)
                    {
                        UbxNavHpposLlhMessage.OverWriteWith(gpmsg);
                        gpmsg = UbxNavHpposLlhMessage;

                        if(gnssProperties != null)
                        {
                            // A high-precision position also refreshes the heading/velocity
                            // status, and then sets both the lat/lon and UTM positions.
                            gnssProperties.SingleAntennaHeadingAndVelocityStatus.Update();

                            gnssProperties.LatLonPoint = UbxNavHpposLlhMessage.LatLonPoint;
                            gnssProperties.UtmPoint = UbxNavHpposLlhMessage.UtmPoint;

                            gnssProperties.PositionStatus.Update();
                        }
                    }
                    break;
                case Aid.Messages.Ubx.UbloxMessage.UbxNAV.RELPOSNED  :
                    {
                        // Taken before OverWriteWith overwrites it, so the time step between
                        // consecutive relative-position messages can be found. For example, stamps
                        // of 1000 then 1200 give (200 + 0xFFFFFFFF) % 0xFFFFFFFF = 200.
                        long prevDeviceTimeStamp = UbxNavRelposNedMessage.DeviceTimeStamp;
                        UbxNavRelposNedMessage.OverWriteWith(gpmsg);
                        gpmsg = UbxNavRelposNedMessage;
                        long deviceTimeStampDiff = ((UbxNavRelposNedMessage.DeviceTimeStamp - prevDeviceTimeStamp) + 0xFFFFFFFF) % 0xFFFFFFFF;
                        // Update compares this stamp with ImuTimeStamp to decide whether the gyro
                        // integral may be added to the headings.
                        RelativePositionReceivedTimeStamp = UbxNavRelposNedMessage.DeviceTimeStamp;

                        float? newMultiAntennaHeading = null;
                        if(UbxNavRelposNedMessage.Heading.HasValue == true)
                        {
                            newMultiAntennaHeading = (float)DirectionCalculator.AddGridConvergenceDegree(UbxNavRelposNedMessage.Heading.Value, CalculatedGnssProperties.UtmPoint);
                        }

                        HeadingStatus = UbxNavRelposNedMessage.HeadingStatus;
                        if(MultiAntennaHeading.HasValue == true && newMultiAntennaHeading.HasValue == true &&  0<deviceTimeStampDiff)
                        {
                            // The heading difference is wrapped into (-180, 180] so a step across
                            // ±180 gives the short-way rate.
                            float headingDiff = (float)Calc.ConvertDegree180(newMultiAntennaHeading.Value - MultiAntennaHeading.Value);
                            // Worked example: a heading that moves from 179 to -179 wraps to +2
                            // degrees. Over a 200 ms step this gives 2 / 0.2 = 10 degrees per
                            // second.
                            float gyroZ = headingDiff / (deviceTimeStampDiff / 1000.0f);
                            MultiAntennaGyroZ = gyroZ;
                            MultiAntennaGyroZLowPass.SetNewValue(gyroZ);
                        }
                        else
                        {
                            // A missing heading or a non-positive time step breaks the rate chain,
                            // so the rate is dropped and the low-pass filter is cleared rather
                            // than fed a jump.
                            MultiAntennaGyroZ = null;
                            MultiAntennaGyroZLowPass.Clear(true);
                        }
                        MultiAntennaHeading = newMultiAntennaHeading;
                        // The multi-antenna heading is always stored on the first receiver's
                        // properties, whatever the frame's source.
                        Gnss1Properties.MultiAntennaHeading = newMultiAntennaHeading;
                    }
                    break;
                case Aid.Messages.Ubx.UbloxMessage.UbxNAV.VELNED     :
                    if(ubxPayloadLength == UbxNavVelNedMessage.UbxNavVelNedPayloadLength)
                    {
                        UbxNavVelNedMessage.OverWriteWith(gpmsg);
                        gpmsg = UbxNavVelNedMessage;
                    }
                    break;
                case Aid.Messages.Ubx.UbloxMessage.UbxNAV.SAT        :
                    if(satMessage != null)
                    {
                        satMessage.OverWriteWith(gpmsg);
                        gpmsg = satMessage;
                    }
                    break;
            }
        }
        return gpmsg;
    }

    private void HandleNmeaMessage(Aid.Messages.Nmea.Nmea0183Message nmea0183Message, GnssProperties gnssProperties)
    {
        string message = nmea0183Message.Message;

        // Proprietary IMU sentence: time, three gyro rates, three accelerations and three
        // long-term gyro values, all parsed with the invariant culture. If any field fails to
        // parse, the whole sentence is ignored.
        if(message.StartsWith("$GMIMU,") == true)
        {
            string[] fields = message.Split(',', '*');

            // Splitting on both ',' and '*' makes the text after '*' a separate field. Twelve
            // fields therefore means the header, ten values and a suffix.
            if(12 <= fields.Length
                && uint.TryParse(fields[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint time)
                && double.TryParse(fields[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double gx)
                && double.TryParse(fields[3] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double gy)
                && double.TryParse(fields[4] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double gz)
                && double.TryParse(fields[5] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double ax)
                && double.TryParse(fields[6] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double ay)
                && double.TryParse(fields[7] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double az)
                && double.TryParse(fields[8] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longTermGx)
                && double.TryParse(fields[9] ,System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longTermGy)
                && double.TryParse(fields[10],System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longTermGz))
            {
                // Unsigned subtraction so a wrapped device time still gives a positive step. No
                // host time is available here, so 0 is passed as the second elapsed time.
                uint devElapsedTimeDiff = time - ImuTimeStamp;
                ImuTimeStamp = time;

                UpdateImuConversionSettings();

                // The Y axis of both the accelerometer and the gyro is negated to match the axis
                // convention of the binary IMU messages before the same conversion runs.
                ImuAccelRaw = new Vector3(ax, -ay, az);
                UpdateImuAccelRawToMountingAttitude();

                ImuGyroRaw = new Attitude(gx, -gy, gz);
                ImuGyroIntegralRaw = new Attitude(longTermGx, -longTermGy, longTermGz);
                UpdateImuGyroRawToMountingAttitude(devElapsedTimeDiff, 0);
            }
        }
        else if(UbxNavHpposLlhMessage.Available == false)
        {
            Nmea0183Decoder.DecodeMessage(gnssProperties, message, false);
        }
        else
        {
            if(System.Text.RegularExpressions.Regex.IsMatch(message, RegexPatternNmeaGxGGA) == true)
            {
                gnssProperties.LastGxggaMessage = message;
                gnssProperties.GxggaMessageRxStatus.Update();
            }
        }
    }

    /// <summary>
    /// Copies the current face and mounting settings into the converter and rebuilds the mounting
    /// rotation; it is called once per IMU sample before any conversion.
    /// </summary>
    private void UpdateImuConversionSettings()
    {
        ImuDimensionConv.MountingFace = MountingFace;
        ImuDimensionConv.DeviceFace = DeviceFace;
        ImuMountingAttitudeMatrix = MountingAttitude.MatrixZyx;
    }

    /// <summary>
    /// Builds an orthonormal frame whose third column is the normalized gravity direction a and
    /// whose second column is the world Y axis projected onto the plane normal to a. This follows
    /// from Y·a = 0 for the constructed axis. For a = (0,0,1): targetAxis = (0,1,-1), cos = 0.7071,
    /// adjacent = 1.4142, the Y axis is (0,1,0), the cross product gives (1,0,0), and the frame is
    /// the identity.
    /// </summary>
    private void UpdateImuAccelRawToMountingAttitude()
    {
        Vector3 convertedAccel = ImuDimensionConv.Convert(ImuAccelRaw).Normalize();
        // A zero reading has no direction, so straight up (0,0,1) is assumed to keep the frame
        // defined.
        if(convertedAccel.L == 0)
        {
            convertedAccel = new Vector3(0, 0, 1);
        }
        Vector3 targetAxisOrg = new Vector3(0, 1, 0);
        Vector3 anyVector = -1 * convertedAccel;
        Vector3 targetAxis = targetAxisOrg - convertedAccel;
        double cos = Vector3.InnerProduct(anyVector, targetAxis) / (anyVector.L * targetAxis.L);
        double adjacent = anyVector.L / cos;
        Vector3 convertedYAxis = (targetAxis.Normalize() * adjacent) - anyVector;
        Vector3 convertedXAxis = convertedYAxis.Normalize();
        Vector3 convertedZAxis = Vector3.OuterProduct(convertedXAxis, convertedAccel);
        Vector3 convertedZAxisUnit = convertedZAxis.Normalize();

        Matrix3 posMatrixToConverted = new Matrix3(convertedZAxisUnit.X,   convertedXAxis.X,   convertedAccel.X,
                                                   convertedZAxisUnit.Y,   convertedXAxis.Y,   convertedAccel.Y,
                                                   convertedZAxisUnit.Z,   convertedXAxis.Z,   convertedAccel.Z);
        // Conjugation by the mounting rotation expresses the gravity frame in mounting
        // coordinates; the converted acceleration is read from the result's third column.
        Matrix3 convertedMatrix = ImuMountingAttitudeMatrix * posMatrixToConverted * ImuMountingAttitudeMatrix.Inverse;
        ImuAccelRawConvertedMatrix = convertedMatrix;
        ImuAccelRawConverted = new Vector3(convertedMatrix.M13, convertedMatrix.M23, convertedMatrix.M33);

        // The "filtered" values are plain copies of the converted ones; all smoothing happens in
        // UpdateAttitude.
        ImuAccelRawFilteredMatrix = ImuAccelRawConvertedMatrix;
        ImuAccelRawFiltered = ImuAccelRawConverted;

        UpdateAttitude();
    }

    /// <summary>
    /// Low-passes the gravity frame matrix and the mounting-converted raw acceleration with one
    /// blend factor, then derives ImuRoll and ImuPitch from the smoothed acceleration. It is called
    /// after every accelerometer conversion.
    /// </summary>
    public void UpdateAttitude()
    {
        Matrix3 diffAccelMatrix = (ImuAccelRawFilteredMatrix - ImuAccelMatrix);
        double elapsedTime = AccelLowPassFilterElapsedTime;
        // Blend factor = 100 / max(ratio * 1000, 100). A ratio of 0 (the property's value until
        // something sets it) gives 1, so the new sample is taken as is; a ratio of 0.5 gives 100 /
        // 500 = 0.2.
        double accelLowPassElapsedTime = elapsedTime / Math.Max(ImuAccelLowPassFilterRatio * AccelLowPassFilterBaseTime, elapsedTime);
        ImuAccelMatrix += diffAccelMatrix * accelLowPassElapsedTime;
        Vector3 accelMatrixAngleX = new Vector3(ImuAccelMatrix.M11, ImuAccelMatrix.M21, ImuAccelMatrix.M31);
        Vector3 accelMatrixAngleY = new Vector3(ImuAccelMatrix.M12, ImuAccelMatrix.M22, ImuAccelMatrix.M32);
        Vector3 accelMatrixAngleZ = new Vector3(ImuAccelMatrix.M13, ImuAccelMatrix.M23, ImuAccelMatrix.M33);

        double rad = Math.Atan2(accelMatrixAngleX.Y, accelMatrixAngleX.X);
        double rollByAccelMatrix = -1 * Math.Atan2(accelMatrixAngleZ.X, accelMatrixAngleZ.Z) * 180 / Math.PI;
        double pitchByAccelMatrix = -1 * Math.Atan2(accelMatrixAngleY.Z, accelMatrixAngleY.Y) * 180 / Math.PI;

        // Unlike the frame above, this vector is not normalized, so ImuAccel keeps the sensor's
        // magnitude.
        Vector3 tmpAccelRaw = ImuMountingAttitudeMatrix * ImuDimensionConv.DimensionConversionMatrix * ImuAccelRaw;

        Vector3 diffAccel;
        diffAccel = (tmpAccelRaw - ImuAccel);
        // Each axis step is compressed before blending, so a single spike moves ImuAccel only
        // slightly. For example, a jump of 0.5 becomes 0.01 + 0.49 * 0.01 = 0.0149.
        diffAccel.X = CompressionFilter(diffAccel.X, DefaultImuAccelCompressionFilterThreshold, ImuAccelCompressionFilterRatio);
        diffAccel.Y = CompressionFilter(diffAccel.Y, DefaultImuAccelCompressionFilterThreshold, ImuAccelCompressionFilterRatio);
        diffAccel.Z = CompressionFilter(diffAccel.Z, DefaultImuAccelCompressionFilterThreshold, ImuAccelCompressionFilterRatio);
        ImuAccel += diffAccel * accelLowPassElapsedTime;

        // Roll and pitch in degrees from the smoothed vector. For example, (0,0,9.8) gives 0 and
        // 0, and (1,0,1) gives roll -45.
        ImuRoll = (float)(Math.Atan2(-ImuAccel.X, ImuAccel.Z) * 180 / Math.PI);
        ImuPitch = (float)(Math.Atan2(ImuAccel.Y, ImuAccel.Z) * 180 / Math.PI);
    }

    /// <summary>
    /// Passes differences up to the threshold unchanged and scales only the excess above it by
    /// ratio, keeping the sign. With threshold 0.01 and ratio 0.01, -0.02 becomes -0.0101.
    /// </summary>
    private static double CompressionFilter(double diff, double threshold, double ratio)
    {
        double absDiff = Math.Abs(diff);
        if(threshold < absDiff)
        {
            diff = Math.Sign(diff) * (threshold + (absDiff - threshold)*ratio);
        }
        return diff;
    }

    /// <summary>
    /// Converts the gyro rate and gyro integral into mounting coordinates. Only the rate goes
    /// through ApplyFilterToGyroZ, and only the device time step is used.
    /// </summary>
    private void UpdateImuGyroRawToMountingAttitude(uint devElapsedTime, ulong elapsedTime)
    {
        ImuGyroRawConverted = ConvertGyroRawToMountingAttitude(ImuGyroRaw);
        ImuGyroRawFiltered = ApplyFilterToGyroZ(ImuGyroZFilter, ImuGyroRawConverted, devElapsedTime);

        ImuGyroIntegralRawConverted = ConvertGyroRawToMountingAttitude(ImuGyroIntegralRaw);

        ImuGyroIntegralRawFiltered = ImuGyroIntegralRawConverted;
    }

    /// <summary>
    /// Treats the three per-axis values as Z-Y-X angles, conjugates their rotation matrix by the
    /// mounting rotation and reads the angles back with the matching extraction. With an identity
    /// mounting the input comes back unchanged as long as Y lies within ±90 and X and Z within
    /// ±180.
    /// </summary>
    public Attitude ConvertGyroRawToMountingAttitude(Attitude gyroRaw)
    {
        Attitude convertedGyroRaw = ImuDimensionConv.Convert(gyroRaw);

        Matrix3 convertedMatrix = ImuMountingAttitudeMatrix * convertedGyroRaw.MatrixZyx * ImuMountingAttitudeMatrix.Inverse;
        double gz = (Math.Atan2(convertedMatrix.M21, convertedMatrix.M11) * 180 / Math.PI);
        double gy = (Math.Asin(-convertedMatrix.M31) * 180 / Math.PI);
        double gx = (Math.Atan2(convertedMatrix.M32, convertedMatrix.M33) * 180 / Math.PI);
        return new Attitude(gx, gy, gz);
    }

    /// <summary>
    /// Rebuilds the attitude from its converted components when the time step is positive, and
    /// otherwise returns the input as it is.
    /// </summary>
    private Attitude ApplyFilterToGyroZ(Kalman1D kalmanFilter, Attitude gyroConverted, uint elapsedTime)
    {
        double gyroRawConvertedZ = gyroConverted.Z;

        if(0 < elapsedTime)
        {
            double currentGyroZ = gyroRawConvertedZ;

            return new Attitude(gyroConverted.X, gyroConverted.Y, currentGyroZ);
        }
        else
        {
            return gyroConverted;
        }
    }

    /// <summary>
    /// Copies the fused attitude and GNSS state into mobileStatus. Position is the fused UTM point
    /// plus the rotated lever arm from the antenna to the requested reference offset; velocity is
    /// the forward speed along body Y rotated into world axes.
    /// </summary>
    public void UpdateMobileStatus(MobileStatus mobileStatus, Vector3 refPositionOffset)
    {
        mobileStatus.Heading = (float)GyroIntegratedAttitude.Z;
        mobileStatus.Angle = GyroIntegratedAttitude;
        mobileStatus.Position = CalculatedGnssProperties.UtmPoint + CalcPositionOffset(refPositionOffset - GnssAntennaPosFromRefPoint);
        mobileStatus.Velocity = GyroIntegratedAttitudeMatrix * new Vector3(0, CalculatedGnssProperties.SingleAntennaVelocity, 0);
        mobileStatus.IsActive = CalculatedGnssProperties.PositionStatus.IsActive;
        // Reading the GNSS status is guarded; if the getter throws, the status is reported as
        // NoConnection.
        try
        {
            mobileStatus.GnssStatus = CalculatedGnssProperties.GnssStatus;
        }catch
        {
            mobileStatus.GnssStatus = GnssProperties.GnssStatusEnum.NoConnection;
        }
        mobileStatus.Direction = Direction;
    }

    /// <summary>
    /// Rotates a body-frame offset into world axes with the current fused attitude matrix.
    /// </summary>
    public Vector3 CalcPositionOffset(Vector3 basePositionOffset)
    {
        return GyroIntegratedAttitudeMatrix * basePositionOffset;
    }

    /// <summary>
    /// Extrapolates forecastTime seconds ahead; the unit matches Update, which scales the same gyro
    /// rates by milliseconds / 1000. Only heading is advanced by the calibrated gyro Z rate, while
    /// roll and pitch are only wrapped. The position offset is a weighted average of travel along
    /// the current and the predicted attitude.
    /// </summary>
    public void EstimatePositionAndAttitude(double forecastTime,
                                                   out float heading, out float roll, out float pitch,
                                                   out Matrix3 estimatedAttitudeMatrix,
                                                   out Vector3 estimatedPositionOffset)
    {
        heading = (float)GyroIntegratedAttitude.Z;
        roll = (float)GyroIntegratedAttitude.Y;
        pitch = (float)GyroIntegratedAttitude.X;

        Attitude estimatedGyroIntegratedAttitude = forecastTime * ImuGyroCalibrated;

        heading += (float)estimatedGyroIntegratedAttitude.Z;
        // The C# remainder keeps the sign, so each angle is then folded into [-180, 180]. For
        // example, 350 becomes 350 - 360 = -10, and -370 % 360 is already -10.
        heading = heading % 360;
        if(180 < Math.Abs(heading))
        {
            heading = heading + ((-1) * Math.Sign(heading)) * 360;
        }

        roll = roll % 360;
        if(180 < Math.Abs(roll))
        {
            roll = roll + ((-1) * Math.Sign(roll)) * 360;
        }

        pitch = pitch % 360;
        if(180 < Math.Abs(pitch))
        {
            pitch = pitch + ((-1) * Math.Sign(pitch)) * 360;
        }

        Attitude estimatedAttitude = new Attitude(pitch, roll, heading);
        estimatedAttitudeMatrix = estimatedAttitude.MatrixZyx;

        float vel = Gnss1Properties.SingleAntennaVelocity;
        Vector3 locVelocity;
        // Speed is taken as a magnitude along body Y and negated only when driving backward;
        // Neutral and any other value count as forward.
        switch(Direction)
        {
            case MobileStatus.DirectionEnum.Neutral     : locVelocity = new Vector3(0, vel, 0); break;
            case MobileStatus.DirectionEnum.Forward     : locVelocity = new Vector3(0, vel, 0); break;
            case MobileStatus.DirectionEnum.Backward    : locVelocity = new Vector3(0, -vel, 0); break;
            default: locVelocity = new Vector3(0, vel, 0); break;
        }
        // Trapezoid-like weighting with one third on the current attitude and two thirds on the
        // predicted one. With equal attitudes, 2 m/s and 0.5 s the offset is (v + 2v) / 3 * 0.5 =
        // 1 m along the heading.
        estimatedPositionOffset = (((GyroIntegratedAttitudeMatrix * locVelocity) + (estimatedAttitudeMatrix * locVelocity) * 2)/3) * forecastTime;
    }

    /// <summary>
    /// Fuses the latest sensor state, in milliseconds, and must run after the IMU and GNSS messages
    /// it should reflect have been handled. Step order: gyro smoothing and drift checks, the
    /// gyro-integral correction window, the position-based single-antenna heading, heading
    /// low-pass, multi-antenna override, publishing to CalculatedGnssProperties, and finally the
    /// direction decision.
    /// </summary>
    public virtual void Update(ulong elapsedTime/*[ms]*/)
    {
        // A zero step is skipped. With a zero filter ratio, the blend factors below would compute
        // 0 / max(0, 0) and produce NaN.
        if(elapsedTime == 0)
        {
            return;
        }

        Attitude gyroRaw = ImuGyroRawFiltered;

        Attitude ImuGyroDiff = (gyroRaw - ImuGyro);
        // Same blend rule as the accelerometer, using the real elapsed time. For example, a ratio
        // of 0.5 at 100 ms gives 100 / 500 = 0.2, and a ratio of 0 gives 1.
        double ImuGyroLowPassElapsedTime = (double)elapsedTime / Math.Max(ImuGyroLowPassFilterRatio * GyroLowPassFilterBaseTime, elapsedTime);
        ImuGyro += ImuGyroDiff * ImuGyroLowPassElapsedTime;

        Attitude ImuGyroLowPassDiff = (gyroRaw - ImuGyroLowPass);
        ImuGyroLowPass += ImuGyroLowPassDiff * ImuGyroLowPassRatio;

        // Drift is only observed while stopped and while a multi-antenna yaw rate exists. The
        // count of consecutive low-variance samples of the IMU-minus-GNSS yaw-rate difference
        // resets as soon as the variance reaches 0.01.
        if(MultiAntennaGyroZLowPass.Valid == true && Direction == MobileStatus.DirectionEnum.Neutral)
        {
            GyroZDriftAutoCalLowPass.SetNewValue(ImuGyroLowPass.Z - MultiAntennaGyroZLowPass.FilteredValue);
            if(GyroZDriftAutoCalLowPass.Valiance < GyroZDriftAutoCalValianceThreshold)
            {
                ++GyroDriftZDetectCount;
            }
            else
            {
                GyroDriftZDetectCount = 0;
            }
        }

        // Age of the last relative-position message on the IMU clock, in seconds. It is computed
        // in double, so an IMU stamp older than that message gives a negative value.
        double relativePositionElapsedTime = ((double)ImuTimeStamp - (double)RelativePositionReceivedTimeStamp)/1000.0;

        Attitude compensatedRawDiffAngle;
        // The gyro integral, less drift over the same span, is added to the headings only when the
        // relative position is between 0 and 400 ms old. For example, stamps of 10250 and 10000
        // give 0.25 s and integral - 0.25 * drift.
        if(0.0 < relativePositionElapsedTime && relativePositionElapsedTime < 0.400)
        {
            compensatedRawDiffAngle = (ImuGyroIntegralRawFiltered - relativePositionElapsedTime * ImuGyroDrift);
        }
        else
        {
            compensatedRawDiffAngle = Attitude.Zero;
        }

        float integratedRoll = ImuRoll;
        float integratedPitch = ImuPitch;

        if(Gnss1Properties.SingleAntennaHeading != null)
        {
            // The first heading seen just seeds the reference point and the position-based
            // heading.
            if(LastPositionForSingleAntennaHeading == null)
            {
                LastPositionForSingleAntennaHeading = Gnss1Properties.UtmPoint;
                SingleAntennaHeadingFromPosition = Gnss1Properties.SingleAntennaHeading.Value;
            }
            else
            {
                Vector3 diffPos = (Gnss1Properties.UtmPoint - LastPositionForSingleAntennaHeading.Value);
                diffPos.Z = 0;
                // A new heading is taken only after more than 0.1 UTM units of horizontal
                // movement: -90 + atan2(dy, dx) in degrees. Moving +Y gives 0 and moving +X gives
                // -90.
                if(0.1 < diffPos.L)
                {
                    SingleAntennaHeadingFromPosition = (float)(-90 + Math.Atan2(diffPos.Y, diffPos.X) * 180 / Math.PI);
                    LastPositionForSingleAntennaHeading = Gnss1Properties.UtmPoint;
                }
                else if(VehicleStoppedVelocityThreshold < Gnss1Properties.SingleAntennaVelocity)
                {
                    SingleAntennaHeadingFromPosition += (float)((elapsedTime/1000.0) * ImuGyroCalibrated).Z;
                }
                // The position-based value replaces the receiver heading, so later reads of
                // Gnss1Properties see it instead of the PVT heading.
                Gnss1Properties.SingleAntennaHeading = (float)(SingleAntennaHeadingFromPosition);
            }
        }

        double LastPosSingleAntennaAngleZ;
        if(Gnss1Properties.SingleAntennaHeading != null)
        {
            LastPosSingleAntennaAngleZ = Gnss1Properties.SingleAntennaHeading.Value;
        }
        else
        {
            LastPosSingleAntennaAngleZ = 0;
        }

        double CalcLastPosSingleAntennaAngleZ;
        if(CalculatedGnssProperties.SingleAntennaHeading != null)
        {
            CalcLastPosSingleAntennaAngleZ = CalculatedGnssProperties.SingleAntennaHeading.Value;
        }
        else
        {
            CalcLastPosSingleAntennaAngleZ = 0;
        }

        // Gap from the previously published heading to the new one, folded into (-180, 180] so the
        // filter turns the short way. For example, 170 - (-170) = 340 becomes -20.
        double calcAngleDiff = (LastPosSingleAntennaAngleZ - CalcLastPosSingleAntennaAngleZ);
        calcAngleDiff = ((calcAngleDiff % 360) + 360) % 360;
        calcAngleDiff = (180 < calcAngleDiff) ? calcAngleDiff - 360 : calcAngleDiff;

        // The heading filter ratio grows with speed and is capped at the configured ratio. With
        // the default 0.5: speed 0.5 gives 0.25, speed 2 gives 0.5, and standing still gives 0,
        // which means factor 1 and no smoothing.
        double ratio = Utility.Calc.TrimValue<double>((SingleAntennaHeadingLowPassFilterRatio) * Gnss1Properties.SingleAntennaVelocity, 0.0, SingleAntennaHeadingLowPassFilterRatio);
        // For example, ratio 0.5 at 100 ms gives 100 / max(1000, 100) = 0.1, so the heading moves
        // 10 percent of the gap each call before the gyro-integral correction is added.
        double lowPassElapsedTime = (double)elapsedTime / Math.Max(ratio * HeadingLowPassFilterBaseTime, elapsedTime);
        double gyroIntegratedAttitudeZ = (CalcLastPosSingleAntennaAngleZ + calcAngleDiff * lowPassElapsedTime);
        gyroIntegratedAttitudeZ += compensatedRawDiffAngle.Z;

        gyroIntegratedAttitudeZ = gyroIntegratedAttitudeZ % 360;
        if(180 < Math.Abs(gyroIntegratedAttitudeZ))
        {
            gyroIntegratedAttitudeZ = gyroIntegratedAttitudeZ + ((-1) * Math.Sign(gyroIntegratedAttitudeZ)) * 360;
        }

        double? multiAntennaAttitudeZ = null;
        // Without a current relative-position message the multi-antenna heading is discarded, so
        // the fused heading falls back to the single-antenna value.
        if(UbxNavRelposNedMessage.Available == false)
        {
            MultiAntennaHeading = null;
        }
        if(MultiAntennaHeading.HasValue == true)
        {
            // The multi-antenna heading gets the same gyro-integral correction plus the antenna
            // yaw offset. Roll and pitch receive their antenna offsets only in this branch.
            multiAntennaAttitudeZ = (MultiAntennaHeading.Value + compensatedRawDiffAngle.Z + (float)GnssAntennaAttitudeOffset.Z) % 360;
            if(180 < Math.Abs(multiAntennaAttitudeZ.Value))
            {
                multiAntennaAttitudeZ += ((-1) * Math.Sign(multiAntennaAttitudeZ.Value)) * 360;
            }

            integratedRoll = (integratedRoll + (float)GnssAntennaAttitudeOffset.Y) % 360;
            if(180 < Math.Abs(integratedRoll))
            {
                integratedRoll += ((-1) * Math.Sign(integratedRoll)) * 360;
            }

            integratedPitch = (integratedPitch + (float)GnssAntennaAttitudeOffset.X) % 360;
            if(180 < Math.Abs(integratedPitch))
            {
                integratedPitch += ((-1) * Math.Sign(integratedPitch)) * 360;
            }
        }

        {
            // The multi-antenna heading wins whenever it exists; otherwise the filtered
            // single-antenna heading is used.
            double gyroIntegratedAttitudeZPriority = (multiAntennaAttitudeZ.HasValue == false)
                                                ? gyroIntegratedAttitudeZ
                                                : multiAntennaAttitudeZ.Value;

            GyroIntegratedAttitude = new Attitude(integratedPitch, integratedRoll, gyroIntegratedAttitudeZPriority);
            GyroIntegratedAttitudeMatrix = GyroIntegratedAttitude.MatrixZyx;
        }

        // The first receiver's state is snapshotted and then combined with the computed headings,
        // roll and pitch. The filtered single-antenna heading is published separately from the
        // multi-antenna one, so the next call's low-pass can start from it.
        GnssPropertiesSource.UpdateWith(Gnss1Properties);

        CalculatedGnssProperties.UpdateWith(  GnssPropertiesSource,
            (float)gyroIntegratedAttitudeZ,
            Gnss1Properties.SingleAntennaVelocity,
            (float?)multiAntennaAttitudeZ,
            integratedRoll, integratedPitch);

        // Forward is the default, and it stays Forward whenever no multi-antenna heading has been
        // published.
        var direction = MobileStatus.DirectionEnum.Forward;
        {
            if(CalculatedGnssProperties.MultiAntennaHeading != null)
            {
                if(CalculatedGnssProperties.SingleAntennaHeading != null)
                {
                    // Forward versus backward compares the published multi-antenna and
                    // single-antenna headings. A gap within ±90 degrees after folding means the
                    // track follows the antenna baseline.
                    float headingDiff = CalculatedGnssProperties.MultiAntennaHeading.Value - CalculatedGnssProperties.SingleAntennaHeading.Value;
                    headingDiff = (headingDiff % 360 + 360) % 360;
                    headingDiff = (180 < headingDiff) ? headingDiff - 360 : headingDiff;

                    // Hysteresis: a moving vehicle stays moving down to 0.0277 - 0.01 = 0.0177,
                    // while a stopped one needs more than 0.0277 + 0.01 = 0.0377 to count as
                    // moving again.
                    double threshold = (IsMoving == true) ? -0.01 : GyroZDriftAutoCalValianceThreshold;
                    IsMoving = Gnss1Properties.SingleAntennaVelocity > VehicleStoppedVelocityThreshold + threshold;

                    if(IsMoving == false)
                    {
                        direction = MobileStatus.DirectionEnum.Neutral;
                    }
                    else if(Math.Abs(headingDiff) <= 90)
                    {
                        direction = MobileStatus.DirectionEnum.Forward;
                    }
                    else
                    {
                        direction = MobileStatus.DirectionEnum.Backward;
                    }
                }
                else if(Gnss1Properties.SingleAntennaVelocity < VehicleStoppedVelocityThreshold)
                {
                    direction = MobileStatus.DirectionEnum.Neutral;
                }
                else
                {
                    direction = MobileStatus.DirectionEnum.Forward;
                }
            }
        }
        Direction = direction;
    }


    /// <summary>
    /// Device families; DeviceType maps only the two known serial prefixes and reports NotAvailable
    /// for everything else.
    /// </summary>
    public enum DeviceTypeEnum
    {
        NotAvailable = -1,
        GPlus = 0,
        Sgd = 1,
        GMini = 2,
        GMiniR_v1v2 = 3,
        G2 = 4,
        GMiniR_v3 = 5,
        G2A = 6,
    }
}
