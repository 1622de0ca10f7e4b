/*
 * Three motor gain levels whose values run 500, 1000 and 1500, so Low is half of Normal and High
 * is one and a half times Normal.
 */
namespace Aid.AgriBusCore
{
    public enum AutoDriveHxgnMotorGainTypeEnum : int
    {
        Low = 500,
        Normal = 1000,
        High = 1500,
    }
}
