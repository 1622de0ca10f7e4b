namespace Aid.AgriBusCore
{
    /// <summary>
    /// 操舵区分
    /// </summary>
    public enum AutoDriveSteeringSystemEnum : int
    {
        /// <summary>
        /// 前輪操向
        /// </summary>
        FrontWheelSteering,

        /// <summary>
        /// 後輪操向
        /// </summary>
        RearWheelSteering,
    }
}
