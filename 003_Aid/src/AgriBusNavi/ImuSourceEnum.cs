namespace Aid.AgriBusNavi
{
    public enum ImuSourceEnum : int
    {
        /// <summary>
        /// IMU情報は使わない
        /// </summary>
        None = 0,
        /// <summary>
        /// 本装置に内蔵のセンサ
        /// </summary>
        InternalSensor = 1,
        /// <summary>
        /// GNSS受信機に内蔵もしくは接続可能なセンサ
        /// </summary>
        ExternalGnss,
        /// <summary>
        /// GPlus and GMini follow ExternalGnss implicitly as 3 and 4; inserting above them
        /// renumbers them.
        /// </summary>
        GPlus,
        GMini,
    }
}
