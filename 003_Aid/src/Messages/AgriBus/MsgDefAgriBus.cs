using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using Aid.AgriBusNavi;
using Aid.IsoNetwork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aid.Messages.AgriBus
{
    #region GPlusMountingInfoMessage

    /// <summary>
    /// 聶荷 ⅴ聽钾探     class
    /// TYPE  : 0xD
    /// RES   : Value
    /// FROM  : App
    /// TO    : Device
    /// LEN   : 74
    /// 2byte : GPlus Mount Target Axis , Device Mount Axis
    /// 24byte: Imu Mounting Angle (X,Y,Z)
    /// 24byte: Gnss Antenna Pos From Point of Reference (X,Y,Z)
    /// 24byte: Gnss Antenna Attitude Offset (X,Y,Z)
    /// </summary>
    public class GPlusMountingInfoMessage : AgriBusMessage
    {
        #region ˙A˙m public const
        public const byte GPlusMountingInfoMessagePayloadLength = 74;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public GPlusMountingInfoMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device)
        {

        }

        #endregion



        /// <summary>
        /// IMU reference mounting axis:  
        /// in FENCE G+ configuration this is the face up axis 
        /// in DeviceMesureRPY Form is static axis
        /// </summary>
        public ImuMountingFaceEnum MountingFace { get; set; }

        /// <summary>
        /// Device mounting axis:  
        /// in FENCE G+ configuration this is the face up axis 
        /// in DeviceMesureRPY Form is Reference axis
        /// </summary>
        public ImuDeviceFaceEnum DeviceFace { get; set; }

        /// <summary>
        /// Calibration:
        /// IMU mounting angle
        /// </summary>
        public Aid.Geometry.Attitude MountingAttitude { get; set; } = Geometry.Attitude.Zero;

        /// <summary>
        ///  essential when in lateration + attitude method 
        ///  in FENCE G+ 38o is used identify antenna 1/2 
        /// </summary>
        public Aid.Geometry.Vector3 GnssAntennaPosFromRefPoint { get; set; } = Geometry.Vector3.Zero;

        /// <summary>
        /// Calibration: 
        /// Angle Offset of multiple Antenna, can be compensated.
        /// When Using receiver with integrated dual antenna,
        /// reading Y is the most important as that says : relative angle difference between the primary and the secondary antenna
        /// </summary>
        public Aid.Geometry.Attitude GnssAntennaAttitudeOffset { get; set; } = Geometry.Attitude.Zero;


        /// <summary>
        /// Constructor
        /// </summary>
        public GPlusMountingInfoMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(GPlusMountingInfoMessagePayloadLength, MessageTypeEnum.GPlusMountingInfo, messageFunction, dstAddress, srcAddress)
        {
        }

        /// <summary>
        /// Update Binary Data.
        /// </summary>
        public override void UpdateBinaryData()
        {
            // The base is updated first, so the payload buffer exists before the fields are
            // written into it.
            base.UpdateBinaryData();

            Span<byte> payload;

            ///Axis FaceName 1 + 1 byte 
            payload = Payload;
            // Layout is 2 face bytes, then nine doubles of 8 bytes each, giving 2 + 72 = 74 bytes.
            // The offsets below must stay contiguous from 2 to 66.
            payload[0] = (byte)this.MountingFace;
            ///Axis FaceName 2 + 1 byte 
            payload = Payload;
            payload[1] = (byte)this.DeviceFace;

            ///Attitude X +8 byte
            payload = Payload;
            // BitConverter uses host byte order, which is little-endian on Android targets.
            BitConverter.GetBytes(this.MountingAttitude.X).CopyTo(payload[2..]);

            ///Attitude Y +8 byte
            payload = Payload;
            BitConverter.GetBytes(this.MountingAttitude.Y).CopyTo(payload[10..]);

            ///Attitude Z +8 byte
            payload = Payload;
            BitConverter.GetBytes(this.MountingAttitude.Z).CopyTo(payload[18..]);

            ///Antenna Pos From Ref Point  X +8 byte
            var antPos = this.GnssAntennaPosFromRefPoint;
            payload = Payload;
            BitConverter.GetBytes(antPos.X).CopyTo(payload[26..]);

            ///Antenna Pos From Ref Point  Y +8 byte
            payload = Payload;
            BitConverter.GetBytes(antPos.Y).CopyTo(payload[34..]);

            ///Antenna Pos From Ref Point  Z +8 byte
            payload = Payload;
            BitConverter.GetBytes(antPos.Z).CopyTo(payload[42..]);

            ///Antenna Pos From Attitude Offset  X +8 byte
            payload = Payload;
            BitConverter.GetBytes(this.GnssAntennaAttitudeOffset.X).CopyTo(payload[50..]);

            ///Antenna Pos From Attitude Offset  Y +8 byte
            payload = Payload;
            BitConverter.GetBytes(this.GnssAntennaAttitudeOffset.Y).CopyTo(payload[58..]);

            ///Antenna Pos From Attitude Offset  Z +8 byte
            payload = Payload;
            BitConverter.GetBytes(this.GnssAntennaAttitudeOffset.Z).CopyTo(payload[66..]);

            // Runs after all payload writes, so the CRC covers the final bytes.
            this.UpdateCrc24();
        }



        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            // No fields are decoded back from the payload, so after OverWriteWith the properties
            // keep their previous values.
            base.UpdateFromBinaryData();
        }


        /// <summary>
        /// この構造体でオーバーライトされるのは、プロセスデータなので、プロセスデータ出会って
        /// Payload の長さが合わない時は例外。
        /// </summary>
        /// <param name="msg">むずめいg</param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only messages of the same type with exactly 74 payload bytes are copied. Anything
            // else throws before the buffer is overwritten.
            if (msg.MessageType != this.MessageType) { throw new ArgumentException(); }//正しくAgiBus情報からコピー
            if (msg.PayloadLength != GPlusMountingInfoMessagePayloadLength) { throw new ArgumentException(); }//正しい長さのみ
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }


    }

    #endregion

    #region HxgnSteerSettingsCommandMessage

    /// <summary>
    /// AgriBus Message for HxgnSteer Encoder Setup.
    /// </summary>
    public class HxgnSteerSettingsCommandMessage : AgriBusMessage
    {
        #region Public constants

        public const byte HxgnSteerSettingsCommandMessagePayloadLength = 24;
        /// <summary>
        /// At 0.2 per encoder count, 5 counts make one unit of steering angle.
        /// </summary>
        public const float EncoderToSteeringAngleRatio = 0.2f;
        #endregion

        public ushort EncoderCenterPosition { get; set; }
        public ushort EncoderPositionMin { get; set; }
        public ushort EncoderPositionMax { get; set; }


        public HxgnSteerSettingsCommandMessage() : this(AddressEnum.AutoDrive, AddressEnum.App) { }

        public HxgnSteerSettingsCommandMessage(AddressEnum dstAddress = AddressEnum.AutoDrive, AddressEnum srcAddress = AddressEnum.App) :
            base(HxgnSteerSettingsCommandMessagePayloadLength, MessageTypeEnum.HxgnSteerSettingsCommand, MessageFunctionEnum.Command, dstAddress, srcAddress)
        {
        }

        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Span<byte> payload = Payload;
            // Every byte is preset to 0xFF. Bytes that are not written below (0-3, 6-7, 10-11,
            // 14-23) go out as 0xFF.
            payload.Fill(0xFF);

            payload = Payload;
            // Encoder values are written little-endian as 16 bits each at offsets 4, 8 and 12. The
            // two bytes after each one stay 0xFF.
            payload[4] = (byte)(EncoderCenterPosition & 0xFF);
            payload[5] = (byte)((EncoderCenterPosition >> 8) & 0xFF);

            payload = Payload;
            payload[8] = (byte)(EncoderPositionMin & 0xFF);
            payload[9] = (byte)((EncoderPositionMin >> 8) & 0xFF);

            payload = Payload;
            payload[12] = (byte)(EncoderPositionMax & 0xFF);
            payload[13] = (byte)((EncoderPositionMax >> 8) & 0xFF);

            this.UpdateCrc24();

        }
    }

    #endregion

    #region HxgnSteerStatusMessage

    /// <summary>
    /// AgriBus Message for HxgnSteer Status.
    /// </summary>
    public class HxgnSteerStatusMessage : AgriBusMessage
    {
        #region Public constants

        public const byte HxgnSteerStatusMessagePayloadLength = 22;
        public const float EncoderToSteeringAngleRatio = 0.2f;
        #endregion

        public byte EncoderPositionFeedbackEnabled { get; private set; }
        public byte ControlStatus { get; private set; }
        public ushort EncoderRawPosition { get; private set; }
        public ushort EncoderDriftEstimated { get; private set; }
        public ushort EstimatedWheelPosition { get; private set; }
        public ushort EncoderCenterPosition { get; private set; }
        public ushort EncoderPositionLimit { get; private set; }
        public ushort EncoderPositionMin { get; private set; }
        public ushort EncoderPositionMax { get; private set; }
        public ushort EncoderCommandPosition { get; private set; }
        public bool EncoderSettingsAcceptable { get; private set; }
        public bool EncoderSettingsEnabled { get; private set; }

        public float CurrentSteeringAndle { get; private set; }

        public HxgnSteerStatusMessage() : this(AddressEnum.AutoDrive, AddressEnum.App) { }

        public HxgnSteerStatusMessage(AddressEnum dstAddress = AddressEnum.AutoDrive, AddressEnum srcAddress = AddressEnum.App) :
            base(HxgnSteerStatusMessagePayloadLength, MessageTypeEnum.HxgnSteerStatus, MessageFunctionEnum.Value, dstAddress, srcAddress)
        {
            // A status older than 2 s is treated as timed out by the base timeout logic.
            TimeoutTimeMs = 2000;

        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            EncoderPositionFeedbackEnabled = Payload[0];
            ControlStatus = Payload[1];
            // All 16-bit fields are little-endian, low byte first, at even offsets 2..17.
            EncoderRawPosition = (ushort)(Payload[2] | Payload[3] << 8);
            EncoderDriftEstimated = (ushort)(Payload[4] | Payload[5] << 8);
            EstimatedWheelPosition = (ushort)(Payload[6] | Payload[7] << 8);
            EncoderCenterPosition = (ushort)(Payload[8] | Payload[9] << 8);
            EncoderPositionLimit = (ushort)(Payload[10] | Payload[11] << 8);
            EncoderPositionMin = (ushort)(Payload[12] | Payload[13] << 8);
            EncoderPositionMax = (ushort)(Payload[14] | Payload[15] << 8);
            EncoderCommandPosition = (ushort)(Payload[16] | Payload[17] << 8);

            var statusByte = Payload[18];
            // Each setting flag is a 2-bit field: bits 0-1 and bits 2-3 of byte 18. It counts as
            // true only when the field equals 1. The values 0, 2 and 3 all read as false.
            EncoderSettingsAcceptable = ((statusByte >> 0) & 0x03) == 0x01;
            EncoderSettingsEnabled = ((statusByte >> 2) & 0x03) == 0x01;

            /// 舵角を算出
            int shiftRawPosition = EncoderRawPosition - EncoderCenterPosition;
            // Angle is the signed offset from the centre, times 0.2, with the sign flipped. For
            // example, raw 1100 with centre 1000 gives -20.0. The subtraction is done in int, so
            // raw below centre gives a positive angle rather than a ushort wraparound.
            this.CurrentSteeringAndle = -1.0f * shiftRawPosition * EncoderToSteeringAngleRatio;
        }

        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Type and exact length are checked before copying, so a partial or foreign message
            // never replaces the cached status.
            if (msg.MessageType != MessageTypeEnum.HxgnSteerStatus) { throw new ArgumentException(); }
            if (msg.PayloadLength != HxgnSteerStatusMessagePayloadLength) { throw new ArgumentException(); }

            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }
    }

    #endregion

    #region ImuDataMessage

    /// <summary>
    /// ImuDataMessage ¾Ïïú򓛇 class
    /// TYPE  : 0x17
    /// RES   : Value
    /// FROM  : App
    /// TO    : Imu
    /// LEN   : 52
    /// 4byte : ジャイロX圓īųÆ
    /// 4byte : ジャイロY圓īųÆ
    /// 4byte : ジャイロZ圓īųÆ
    /// 4byte : 加速度X怪襦篇
    /// 4byte : 加速度Y怪襦篇
    /// 4byte : 加速度Z怪襦篇
    /// 4byte : 磁気X÷őČ詰
    /// 4byte : 磁気Y÷őČ詰
    /// 4byte : 磁気Z÷őČ詰
    /// 4byte : Float      ī耹zúȰ在
    /// </summary>
    public class ImuDataMessage : AgriBusMessage
    {
        #region ˙A˙m public const
        public const byte ImuMessagePayloadLength = 52;
        #endregion


        /// <summary>
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// ジャイロ (degree)
        /// X Roll軸毎秒　SensorDimension by Side
        /// Y Pitch軸毎秒　SensorDimension from Forward(BackSide)
        /// Z Yaw軸毎秒　SensorDimension Top to Tail
        /// </summary>
        public Aid.Geometry.Attitude Gyro { get; private set; }
        public Aid.Geometry.Attitude GyroIntegral { get; private set; }


        /// <summary>
        /// 出力は磁束密度[uT]
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// </summary>
        public Aid.Geometry.Vector3 Mag { get; private set; }


        /// <summary>
        /// 加速度[m/s^2]
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// (down up  られすうがにた)
        /// </summary>
        public Aid.Geometry.Vector3 Accel { get; private set; }

        /// <summary>
        /// 温度(感度のばらつきがあるかもね。)
        /// </summary>
        public float Temp { get; private set; }


        #region ¯xğ

        /// <summary>
        /// Constructor
        /// </summary>
        public ImuDataMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Imu)
        {

        }

        #endregion


        #region ۼݸ

        /// <summary>
        /// Constructor
        /// </summary>
        public ImuDataMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(ImuMessagePayloadLength, MessageTypeEnum.ImuData, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion

        public override void UpdateBinaryData()
        {
        }


        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            ///perRollɓ 4byte Float
            float gyroX = BitConverter.ToSingle(Payload[0..]);
            ///perPitchɓ 4byte Float
            float gyroY = BitConverter.ToSingle(Payload[4..]);
            ///perYaw 4byte Float
            float gyroZ = BitConverter.ToSingle(Payload[8..]);


            ///XŢ³ʼn 4byte Float
            float accelX = BitConverter.ToSingle(Payload[12..]);
            ///YŢ³ʼn 4byte Float
            float accelY = BitConverter.ToSingle(Payload[16..]);
            ///ZŢ³ʼn 4byte Float
            float accelZ = BitConverter.ToSingle(Payload[20..]);


            ///XRaw 4byte Float
            float magX = BitConverter.ToSingle(Payload[24..]);
            ///YRaw 4byte Float
            float magY = BitConverter.ToSingle(Payload[28..]);
            ///ZRaw 4byte Float
            float magZ = BitConverter.ToSingle(Payload[32..]);

            ///温度
            Temp = BitConverter.ToSingle(Payload[36..]);

            ///ジャイロIntegral
            float gyroIntergralX = BitConverter.ToSingle(Payload[40..]);
            float gyroIntergralY = BitConverter.ToSingle(Payload[44..]);
            float gyroIntergralZ = BitConverter.ToSingle(Payload[48..]);

            // FlippedToBottom
            Gyro = new Geometry.Attitude(gyroX, -gyroY, gyroZ);
            GyroIntegral = new Geometry.Attitude(gyroIntergralX, -gyroIntergralY, gyroIntergralZ);
            Mag = new Geometry.Vector3(-magX, -magY, magZ);
            Accel = new Geometry.Vector3(accelX, -accelY, accelZ);
        }


        /// <summary>
        /// この構造体でオーバーライトされるのは、プロセスデータなので、プロセスデータ出会って
        /// Payload の長さが合わない時は例外。
        /// </summary>
        /// <param name="msg">むずめいg</param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // The exact 52-byte length is required, so a 65-byte ImuDataNew payload cannot pass
            // here.
            if (msg.MessageType != MessageTypeEnum.ImuData) { throw new ArgumentException(); }//正しくAgiBus情報からコピー
            if (msg.PayloadLength != ImuMessagePayloadLength) { throw new ArgumentException(); }//正しい長さのみ
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

    }
    #endregion

    #region ImuDataNewMessage
    /// <summary>
    /// ImuDataMessage ¾Ïïú򓛇 class
    /// TYPE  : 0x47
    /// RES   : Value
    /// FROM  : App
    /// TO    : Imu
    /// LEN   : 65
    /// 4byte : ジャイロX圓īųÆ
    /// 4byte : ジャイロY圓īųÆ
    /// 4byte : ジャイロZ圓īųÆ
    /// 4byte : 加速度X怪襦篇
    /// 4byte : 加速度Y怪襦篇
    /// 4byte : 加速度Z怪襦篇
    /// 4byte : 磁気X÷őČ詰
    /// 4byte : 磁気Y÷őČ詰
    /// 4byte : 磁気Z÷őČ詰
    /// 4byte : Float      ī耹zúȰ在
    /// </summary>
    public class ImuDataNewMessage : AgriBusMessage
    {
        #region ˙A˙m public const
        public const byte ImuMessagePayloadLength = 65;
        #endregion


        /// <summary>
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// ジャイロ (degree)
        /// X Roll軸毎秒　SensorDimension by Side
        /// Y Pitch軸毎秒　SensorDimension from Forward(BackSide)
        /// Z Yaw軸毎秒　SensorDimension Top to Tail
        /// </summary>
        public Aid.Geometry.Attitude Gyro { get; private set; }
        public Aid.Geometry.Attitude GyroIntegral { get; private set; }


        /// <summary>
        /// 出力は磁束密度[uT]
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// </summary>
        public Aid.Geometry.Vector3 Mag { get; private set; }


        /// <summary>
        /// 加速度[m/s^2]
        /// 仕様書に書かれている通りの Imu的欲しい値。
        /// (down up  られすうがにた)
        /// </summary>
        public Aid.Geometry.Vector3 Accel { get; private set; }

        /// <summary>
        /// 加速度積分値　X軸前方マイナス
        /// </summary>
        public Aid.Geometry.Vector3 AccelIntegral { get; private set; }

        /// <summary>
        /// 温度(感度のばらつきがあるかもね。)
        /// </summary>
        public float Temp { get; private set; }


        /// <summary>
        /// 1ずつ増える値
        /// </summary>
        public byte CountId { get; private set; } //8bit
        #region ¯xğ

        /// <summary>
        /// Constructor
        /// </summary>
        public ImuDataNewMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Imu)
        {

        }

        #endregion


        #region ۼݸ

        /// <summary>
        /// Constructor
        /// </summary>
        public ImuDataNewMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(ImuMessagePayloadLength, MessageTypeEnum.ImuDataNew, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion

        public override void UpdateBinaryData()
        {
        }


        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            ///perRollɓ 4byte Float
            float gyroX = BitConverter.ToSingle(Payload[0..]);
            ///perPitchɓ 4byte Float
            float gyroY = BitConverter.ToSingle(Payload[4..]);
            ///perYaw 4byte Float
            float gyroZ = BitConverter.ToSingle(Payload[8..]);


            ///XŢ³ʼn 4byte Float
            float accelX = BitConverter.ToSingle(Payload[12..]);
            ///YŢ³ʼn 4byte Float
            float accelY = BitConverter.ToSingle(Payload[16..]);
            ///ZŢ³ʼn 4byte Float
            float accelZ = BitConverter.ToSingle(Payload[20..]);


            ///XRaw 4byte Float
            float magX = BitConverter.ToSingle(Payload[24..]);
            ///YRaw 4byte Float
            float magY = BitConverter.ToSingle(Payload[28..]);
            ///ZRaw 4byte Float
            float magZ = BitConverter.ToSingle(Payload[32..]);

            ///温度
            Temp = BitConverter.ToSingle(Payload[36..]);

            ///ジャイロIntegral
            float gyroIntergralX = BitConverter.ToSingle(Payload[40..]);
            float gyroIntergralY = BitConverter.ToSingle(Payload[44..]);
            float gyroIntergralZ = BitConverter.ToSingle(Payload[48..]);

            float accelIntegralX = BitConverter.ToSingle(Payload[52..]);
            float accelIntegralY = BitConverter.ToSingle(Payload[56..]);
            float accelIntegralZ = BitConverter.ToSingle(Payload[60..]);

            // The counter is 8 bits, so it wraps from 255 to 0. Compare values modulo 256.
            CountId = Payload[64];

            // FlippedToBottom
            Gyro = new Geometry.Attitude(gyroX, -gyroY, gyroZ);
            GyroIntegral = new Geometry.Attitude(gyroIntergralX, -gyroIntergralY, gyroIntergralZ);
            // Mag X and Y are both negated, because the magnetometer faces the opposite way.
            Mag = new Geometry.Vector3(-magX, -magY, magZ);//反対方向向いてるので
            Accel = new Geometry.Vector3(accelX, -accelY, accelZ);
            AccelIntegral = new Geometry.Vector3(accelIntegralX, -accelIntegralY, accelIntegralZ);
        }


        /// <summary>
        /// この構造体でオーバーライトされるのは、プロセスデータなので、プロセスデータ出会って
        /// Payload の長さが合わない時は例外。
        /// </summary>
        /// <param name="msg">むずめいg</param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Requires exactly 65 bytes: thirteen floats (52 + 12) plus the 1-byte counter at
            // offset 64.
            if (msg.MessageType != MessageTypeEnum.ImuDataNew) { throw new ArgumentException(); }//正しくAgiBus情報からコピー
            if (msg.PayloadLength != ImuMessagePayloadLength) { throw new ArgumentException(); }//正しい長さのみ
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

    }
    #endregion

    #region IsoWSMessage
    /// <summary>
    /// IsoWSMessage class
    /// TYPE      : 0x54
    /// UDP DIREC : XMIT/RECV
    /// PROTOCOL  : Lower Port 3020
    ///             Uppert Port 0x8000년래 생산형에 따라 가변
    /// LEN   : 236
    /// 1byte  : Address
    /// 1byte  : Identifier 
    /// 2byte  : Reserved
    /// 4byte  : Pgn
    /// 4byte  : Data Size
    /// 4 x 56 : CAN data 56 byte ƼÙ(from ISOBUS web client)
    /// </summary>
    ///
    public class IsoWSMessage : AgriBusMessage
    {

        #region ˙A˙m public const
        public const int IsoWSDataInfoLength = 12;
        public const int IsoWSDataRawDataLength = 224;//56x4
        public const int IsoWSDataPayloadLength = IsoWSDataInfoLength + IsoWSDataRawDataLength;
        #endregion


        #region Properties
        /// <summary>
        /// transmission/recv xxx address
        /// </summary>
        public byte Address { get; set; }//8

        /// <summary>
        /// transmission/recv xxx identifier index
        /// </summary>
        public byte Identifier { get; set; }//8


        /// <summary>
        /// Pgn ［の拡張PGN24bit実行。
        /// </summary>
        public uint Pgn { get; set; }

        /// <summary>
        /// DataS͈z 送信データの実サイズ
        /// </summary>
        public uint DataSize { get; set; }

        /// <summary>
        /// バイナリデータはでStart位置
        /// </summary>
        public int BinaryDataStartIndex { get; } = 24;

        #endregion
        /// <summary>
        /// One WsMessage instance is reused and refilled on every decode. Holders of this reference
        /// see the next message's data.
        /// </summary>
        public WSMessage WsMessage { get; } = new WSMessage();

        #region ˙A˙m コンストラクタ 斂I妱
        /// <summary>
        /// Constructor
        /// </summary>
        public IsoWSMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.IsoWS)
        {

        }

        #endregion
        #region ˙A˙m コンストラクタ 覓
        /// <summary>
        /// AidIsoMessage.Constructor
        /// </summary>
        public IsoWSMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(IsoWSDataPayloadLength, MessageTypeEnum.IsoWSData, messageFunction, dstAddress, srcAddress)
        {
        }


        #endregion

        #region Information transmit

        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();
            // Address, Identifier, Pgn, DataSize and DataSize bytes of WsMessage data are written
            // on transmit, mirroring the layout read in UpdateFromBinaryData.
            Payload[0] = Address;
            Payload[1] = Identifier;
            BitConverter.GetBytes(this.Pgn).CopyTo(Payload[4..]);
            BitConverter.GetBytes(this.DataSize).CopyTo(Payload[8..]);
            ((IsoMessage)this.WsMessage).BinaryData.AsSpan(0, (int)this.DataSize).CopyTo(Payload[IsoWSDataInfoLength..]);

            this.UpdateCrc24();
        }

        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            Address = Payload[0];
            Identifier = Payload[1];
            // Masks to 24 bits, because the PGN is a 24-bit extended value. Byte 7 of the word is
            // dropped.
            Pgn = BitConverter.ToUInt32(Payload[4..]) & 0x00FFFFFF;//拡張PGN
            // Only the low 16 bits of the size word are used. The upper two bytes are ignored,
            // whatever they contain.
            DataSize = BitConverter.ToUInt32(Payload[8..]) & 0x0000FFFF;//送信データの長さ
            //Data Set
            if (IsoWSDataRawDataLength < this.DataSize)
            {
                throw new ArgumentOutOfRangeException(); ;
            }

            ((IsoMessage)this.WsMessage).DataSize = (int)this.DataSize;
            this.WsMessage.SourceAddress = this.Address;
            this.WsMessage.WSIdentifier = this.Identifier;
            this.WsMessage.StartPos = 0;
            this.WsMessage.TransferDataSize = this.DataSize;
            this.WsMessage.TransferActualDataSize = this.DataSize;
            this.WsMessage.RemainingDataSize = 0;


            // Copies DataSize bytes starting after the 12-byte info block. With DataSize 8 this is
            // payload bytes 12..19. The bound check above keeps the end at or below 236.
            var src = Payload[IsoWSDataInfoLength..(IsoWSDataInfoLength + (int)this.DataSize)];
            src.CopyTo(((IsoMessage)this.WsMessage).BinaryData.AsSpan());
        }

        /// <summary>
        /// この構造体でオーバーライトされるのは、プロセスデータなので、プロセスデータ出会って
        /// Payload の長さが合わない時は例外。
        /// </summary>
        /// <param name="msg">むずめいg</param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.IsoWSData) { throw new ArgumentException(); }//正しくAgiBus情報からコピー
            // Unlike the fixed-length messages, this accepts any payload length up to 236. A short
            // payload must still hold 12 + DataSize bytes, or the slice in UpdateFromBinaryData
            // will fail.
            if (IsoWSDataPayloadLength < msg.PayloadLength) { throw new ArgumentException(); }//正しい長さのみ
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

        #endregion

    }




    /// <summary>
    /// IsoWSDataFragmentMessage class
    /// TYPE      : 0x56
    /// UDP DIREC : XMIT/RECV
    /// PROTOCOL  : Lower Port 3020
    ///             Uppert Port 0x8000년래 생산형에 따라 가변
    /// LEN   : 260
    /// 1byte  : Address
    /// 1byte  : Identifier 
    /// 2byte  : Reserved
    ///{4byte    Pgn 
    /// 4byte    : Data Size 
    /// 4byte  : Start Position 
    /// 4byte  : Transfer Data Size 
    /// 4byte  : Transfer Fragmentation Size 
    /// 4byte  : Remaining Data Size} 
    /// 4x56byte : CAN data 56 byte ƼÙ(from ISOBUS web client)
    /// </summary>

    public class IsoWSFragmentMessage : AgriBusMessage
    {

        #region ˙A˙m public const
        public const int IsoWSDataFragmentInfoLength = 36;
        public const int IsoWSDataFragmentRawDataLength = 224;//56x4
        public const int IsoWSDataFragmentPayloadLength = IsoWSDataFragmentInfoLength + IsoWSDataFragmentRawDataLength;
        #endregion


        #region Properties
        /// <summary>
        /// transmission/recv xxx address
        /// </summary>
        public byte Address { get; set; }//8

        /// <summary>
        /// transmission/recv xxx identifier index
        /// </summary>
        public byte Identifier { get; set; }//8


        /// <summary>
        /// Pgn ［の拡張PGN24bit実行。
        /// </summary>
        public uint Pgn { get; set; }

        /// <summary>
        /// DataS͈z 送信データの実サイズ
        /// </summary>
        public uint DataSize { get; set; }

        /// <summary>
        /// 送信データの始め位置
        /// </summary>
        public uint StartPos { get; set; }

        /// <summary>
        /// 転送予定のデータ長さ
        /// </summary>
        public uint TransferDataSize { get; set; }

        /// <summary>
        /// 転送予定のデータ長さ
        /// </summary>
        public uint TransferActualDataSize { get; set; }

        /// <summary>
        /// 転送予定のデータ長さ
        /// </summary>
        public uint RemainingDataSize { get; set; }


        /// <summary>
        /// バイナリデータはでStart位置
        /// </summary>
        public int DataStartIndex { get; } = 48;

        #endregion
        public WSMessage WsMessage { get; } = new WSMessage();

        #region ˙A˙m コンストラクタ 斂I妱
        /// <summary>
        /// Constructor
        /// </summary>
        public IsoWSFragmentMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.IsoWS)
        {

        }

        #endregion
        #region ˙A˙m コンストラクタ 覓
        /// <summary>
        /// AidIsoMessage.Constructor
        /// </summary>
        public IsoWSFragmentMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(IsoWSDataFragmentPayloadLength, MessageTypeEnum.IsoWSDataFragment, messageFunction, dstAddress, srcAddress)
        {
        }


        #endregion

        #region Information transmit

        public override void UpdateBinaryData()
        {

        }

        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            Address = Payload[0];
            Identifier = Payload[1];
            Pgn = BitConverter.ToUInt32(Payload[4..]) & 0x00FFFFFF;//拡張PGN
            // Offsets 12..15 are skipped. DataSize is read from 16, not 8 as in IsoWSMessage, so
            // the header field order does not match the summary table above. Follow these offsets,
            // not the table.
            DataSize = BitConverter.ToUInt32(Payload[16..]);
            StartPos = BitConverter.ToUInt32(Payload[20..]);
            TransferDataSize = BitConverter.ToUInt32(Payload[24..]) ;
            TransferActualDataSize = BitConverter.ToUInt32(Payload[28..]);
            RemainingDataSize = BitConverter.ToUInt32(Payload[32..]);


            //Data Set
            if (IsoWSDataFragmentRawDataLength < TransferActualDataSize)
            {
                throw new ArgumentOutOfRangeException(); ;
            }

            ((IsoMessage)this.WsMessage).DataSize = (int)this.DataSize;
            this.WsMessage.SourceAddress = this.Address;
            this.WsMessage.WSIdentifier = this.Identifier;
            this.WsMessage.StartPos = this.StartPos;
            this.WsMessage.TransferDataSize = this.TransferDataSize;
            this.WsMessage.TransferActualDataSize = this.TransferActualDataSize;
            this.WsMessage.RemainingDataSize = this.RemainingDataSize;


            // Copies only TransferActualDataSize bytes that start right after the 36-byte header,
            // so a fragment carries at most 224 bytes. WsMessage receives this fragment's slice at
            // offset 0 of its buffer, and StartPos tells the consumer where the slice belongs in
            // the full transfer.
            var src = Payload[IsoWSDataFragmentInfoLength..(IsoWSDataFragmentInfoLength + (int)this.TransferActualDataSize)];
            src.CopyTo(((IsoMessage)this.WsMessage).BinaryData.AsSpan());
        }


        /// <summary>
        /// この構造体でオーバーライトされるのは、プロセスデータなので、プロセスデータ出会って
        /// Payload の長さが合わない時は例外。
        /// </summary>
        /// <param name="msg">むずめいg</param>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.IsoWSDataFragment) { throw new ArgumentException(); }//正しくAgiBus情報からコピー
            // Accepts any length up to 260. A shorter payload must still cover 36 +
            // TransferActualDataSize bytes.
            if (IsoWSDataFragmentPayloadLength < msg.PayloadLength) { throw new ArgumentException(); }//正しい長さのみ
            base.OverWriteWith(msg);
            UpdateFromBinaryData();
        }

        #endregion

    }
    #endregion

    #region HxgnClearAlarmsMessage
    /// <summary>
    /// Steering controller拡張clear Alarm message from app
    /// CAN ID: 0x04625101
    /// </summary>
    public class HxgnClearAlarmsMessage : CanDataMessage
    {

        #region ˙A˙m private const
        private const int HxgnCanId = 0x04625101;
        private const int HxgnCanDataLength = 8;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HxgnClearAlarmsMessage() :
            base(HxgnCanId, true, HxgnCanDataLength, MessageFunctionEnum.Command, AddressEnum.Can2, AddressEnum.App)
        {
            // Data is filled here, so the message can be sent as soon as it is constructed.
            UpdateBinaryData();
        }

        /// <summary>
        /// Update Binary Data.
        /// </summary>
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            ///00000000.0: Clear Missing Control Message Alarm
            ///00000000.1: Clear Actuator Override Alarm
            ///00000000.2: Clear Trajectory control not working alarm
            ///00000000.3: Clear PWM Encoder not working alarm
            ///00000000.4: Clear Drift Alarm
            ///00000000.5: Clear No external power supply alarm
            ///00000000.6: Clear IMU not working alarm
            Data[0] = (byte)(0x31);
            Data[1] = (byte)(0xFF);
            Data[2] = (byte)(0xFF);
            Data[3] = (byte)(0xFF);
            Data[4] = (byte)(0xFF);
            Data[5] = (byte)(0xFF);
            Data[6] = (byte)(0xFF);
            Data[7] = (byte)(0xFF);

            this.UpdateCrc24();
        }
    }
    #endregion

    #region HxgnEncoderPositionFeedbackMessage
    /// <summary>
    /// Steering controller拡張encoder position feedback tom app
    /// CAN ID: 0x04620151
    /// </summary>
    public class HxgnEncoderPositionFeedbackMessage : CanDataMessage
    {

        #region ˙A˙m private const
        private const int HxgnCanId = 0x04620151;
        private const int HxgnCanDataLength = 8;
        #endregion

        public ushort EncoderRawPosition { get; private set; }

        public ushort DriftEstimation { get; private set; }

        public ushort EstimatedWheelPosition { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public HxgnEncoderPositionFeedbackMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(HxgnCanId, true, HxgnCanDataLength, messageFunction, dstAddress, srcAddress)
        {
        }

        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // Byte 0 is skipped. The three 16-bit values are little-endian at bytes 1-2, 3-4 and
            // 5-6.
            this.EncoderRawPosition = (ushort)(Data[1] | (ushort)(Data[2] << 8));
            this.DriftEstimation = (ushort)(Data[3] | (ushort)(Data[4] << 8));
            this.EstimatedWheelPosition = (ushort)(Data[5] | (ushort)(Data[6] << 8));

        }
    }
    #endregion

    #region HxgnOverrideGainMessage
    /// <summary>
    /// Steering controller拡張override gain threshold from app
    /// CAN ID: 0x04195101
    /// </summary>
    public class HxgnOverrideGainMessage : CanDataMessage
    {

        #region ˙A˙m private const
        private const int HxgnCanId = 0x04195101;
        private const int HxgnCanDataLength = 8;
        #endregion

        public ushort OverrideThreshold { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public HxgnOverrideGainMessage(ushort threshold) :
            base(HxgnCanId, true, HxgnCanDataLength, MessageFunctionEnum.Command, AddressEnum.Can2, AddressEnum.App)
        {
            OverrideThreshold = threshold;

            // Encoded at construction. If OverrideThreshold is changed later, UpdateBinaryData
            // must be called again.
            UpdateBinaryData();
        }

        /// <summary>
        /// Update Binary Data.
        /// </summary>
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Data[0] = (byte)(0xFF);
            Data[1] = (byte)(0xFF);
            // The 16-bit threshold goes little-endian into bytes 2-3. All other bytes are 0xFF.
            Data[2] = (byte)(OverrideThreshold & 0xFF);
            Data[3] = (byte)((OverrideThreshold >> 8) & 0xFF);
            Data[4] = (byte)(0xFF);
            Data[5] = (byte)(0xFF);
            Data[6] = (byte)(0xFF);
            Data[7] = (byte)(0xFF);

            this.UpdateCrc24();
        }
    }
    #endregion

    #region HxgnSafetyFeedbackMessage

    /// <summary>
    /// Steering controller拡張alarm feedback tom app
    /// CAN ID: 0x000B0151
    /// </summary>
    public class HxgnSafetyFeedbackMessage : CanDataMessage
    {
        #region ˙A˙m public enum

        /// <summary>
        /// Alarm Code Enum
        /// </summary>
        public enum AlarmCodeEnum : ulong
        {
            /// <summary>
            /// These are single-bit flags, and several alarms can be active at once.
            /// </summary>
            None = (uint)(0), //h00000000: No alarm is currently active
            MissingControlMessage = (uint)(1 << 0), //h00000001: Missing Control Message Alarm
            ActuatorOverride = (uint)(1 << 2), //h00000004: Actuator Override Alarm
            NotReceivingReferencesForTrajectoryController = (uint)(1 << 5), //h00000020: Trajectory control not working alarm
            NotGettingReadingFromPwmEncoder = (uint)(1 << 7), //h00000080: PWM Encoder not working alarm
            DriftAlarm = (uint)(1 << 9), //h00000200: Drift Alarm
            WithoutExternalPowerSupply = (uint)(1 << 14), //h00004000: No external power supply alarm
            ImuNotWorking = (uint)(1 << 15), //h00008000: IMU not working alarm
        }
        #endregion

        #region ˙A˙m private const
        private const int HxgnCanId = 0x000B0151;
        private const int HxgnCanDataLength = 8;
        #endregion

        #region Properties
        /// <summary>
        /// Alarm Code
        /// </summary>
        public ulong AlarmCode { get; private set; }

        #endregion
        #region ˙A˙m コンストラクタ 斂I妱

        /// <summary>
        /// Constructor
        /// </summary>
        public HxgnSafetyFeedbackMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress = AddressEnum.Null, AddressEnum srcAddress = AddressEnum.NoAddress) :
            base(HxgnCanId, true, HxgnCanDataLength, messageFunction, dstAddress, srcAddress)
        {
            // Alarm feedback older than 2 s is treated as timed out.
            TimeoutTimeMs = 2000;

        }
        #endregion

        /// <summary>
        /// Update From Binary Data.
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            // All 8 data bytes are combined little-endian into a 64-bit code. The enum flags use
            // only bits 0-15, so test them with bitwise AND, not equality.
            AlarmCode = Data[0] | (ulong)Data[1] << 8 | (ulong)Data[2] << 16 | (ulong)Data[3] << 24 |
                (ulong)Data[4] << 32 | (ulong)Data[5] << 40 | (ulong)Data[6] << 48 | (ulong)Data[7] << 56;

        }

    }

    #endregion

    #region KeyaSteerSettingsCommandMessage

    /// <summary>
    /// AgriBus Message for KeyaSteer Encoder Setup.
    /// </summary>
    public class KeyaSteerSettingsCommandMessage : AgriBusMessage
    {
        #region Public constants

        public const byte KeyaSteerSettingsCommandMessagePayloadLength = 24;

        #endregion

        /// <summary>
        /// These ints are written as 4 bytes each, unlike the 2-byte ushort fields in
        /// HxgnSteerSettingsCommandMessage.
        /// </summary>
        public int EncoderRawCountCenter { get; set; }
        public int EncoderRawCountMin { get; set; }
        public int EncoderRawCountMax { get; set; }


        public KeyaSteerSettingsCommandMessage() : this(AddressEnum.AutoDrive, AddressEnum.App) { }

        public KeyaSteerSettingsCommandMessage(AddressEnum dstAddress = AddressEnum.AutoDrive, AddressEnum srcAddress = AddressEnum.App) :
            base(KeyaSteerSettingsCommandMessagePayloadLength, MessageTypeEnum.KeyaSteerSettingsCommand, MessageFunctionEnum.Command, dstAddress, srcAddress)
        {
        }

        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Span<byte> payload = Payload;
            // Every byte is preset to 0xFF, so the gaps 0-3 and 16-23 go out as 0xFF.
            payload.Fill(0xFF);

            payload = Payload;
            {
                var payloadsub = payload[4..];
                payloadsub.Fill(0xFF);
                // Each int fills 4 bytes in host byte order, which is little-endian on Android
                // targets. Writes at 4, 8 and 12 are adjacent, so the per-field Fill is always
                // overwritten.
                BitConverter.GetBytes(EncoderRawCountCenter).CopyTo(payloadsub);
            }

            payload = Payload;
            {
                var payloadsub = payload[8..];
                payloadsub.Fill(0xFF);
                BitConverter.GetBytes(EncoderRawCountMin).CopyTo(payloadsub);
            }

            payload = Payload;
            {
                var payloadsub = payload[12..];
                payloadsub.Fill(0xFF);
                BitConverter.GetBytes(EncoderRawCountMax).CopyTo(payloadsub);
            }

            this.UpdateCrc24();
        }
    }

    #endregion
}
