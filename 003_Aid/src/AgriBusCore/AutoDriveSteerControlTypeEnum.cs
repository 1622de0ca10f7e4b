/*
 * Selects steering control by steer angle (0) or by gyro feedback (1).
 */
namespace Aid.AgriBusCore
{
    public enum AutoDriveSteerControlTypeEnum : int
    {
        SteerAngleBase = 0,
        GyroFeedback = 1,
    }
}
