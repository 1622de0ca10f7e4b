/*
 * Contract for a component that turns GNSS or IMU mobile status into vehicle position and
 * attitude. Setters configure the antenna position and attitude offset from the reference point,
 * geomagnetic heading and its offset, the IMU source and the filter ratios. UpdateMobileStatus
 * takes new readings together with a reference offset, and Update advances by elapsed time.
 * EstimatePositionAndAttitude returns heading, roll, pitch, an attitude matrix and a position
 * offset for a forecast time.
 */
using Aid.Geometry;
using Aid.Navigation;


namespace Aid.AgriBusNavi
{
    public interface IPositionAndAttitudeHandler
    {
        public GnssProperties CalculatedGnssProperties { get; }
        public GnssProperties GnssPropertiesSource { get; }
        public Vector3 GnssAntennaPosFromRefPoint { get; set; }
        public Attitude GnssAntennaAttitudeOffset { get; set; }

        /// <summary>
        /// Direction has only a getter, typed by MobileStatus.DirectionEnum, so callers can read it
        /// but not set it.
        /// </summary>
        public MobileStatus.DirectionEnum Direction { get; }
        public bool UseGeoMagHeading { get; set; }
        public float MagOffset { get; set; }
        public ImuSourceEnum ImuSource { get; set; }
        /// <summary>
        /// StartPostionOffsetLocalStartAttitudeSingleAntennaの場合に、ローパスフィルタの係数を決める。
        /// </summary>
        public double SingleAntennaHeadingLowPassFilterRatio { get; set; }

        /// <summary>
        /// 慣性センサ値のローパス係数　Ｙ＝加速度
        /// </summary>
        public double ImuAccelLowPassFilterRatio { get; set; }
        /// <summary>
        /// 慣性センサ値のローパス係数　Ｙ＝ジャイロ
        /// </summary>
        public double ImuGyroLowPassFilterRatio { get; set; }
        /// <summary>
        /// 慣性センサ値のローパス係数　Ｙ＝原型フィルタ
        /// </summary>
        public double ImuAccelCompressionFilterRatio { get; set; }

        /// <summary>
        /// elapsedTime is a ulong, so a negative interval cannot be passed.
        /// </summary>
        public void Update(ulong elapsedTime);
        /// <summary>
        /// GNSS受信機もしくはIMUからのモバイルステータスから姿勢と位置を更新する
        /// </summary>
        /// <param name="mobileStatus"></param>
        /// <param name="refPositionOffset"></param>
        public void UpdateMobileStatus(MobileStatus mobileStatus, Vector3 refPositionOffset);
        /// <summary>
        /// 基準位置に距離オフセットを適用する
        /// </summary>
        /// <param name="offsetBase"></param>
        /// <returns></returns>
        public Vector3 CalcPositionOffset(Vector3 offsetBase);

        public void EstimatePositionAndAttitude(double forecastTime, out float heading, out float roll, out float pitch, out Matrix3 estimatedAttitudeMatrix, out Vector3 estimatedPositionOffset);
    }
}
