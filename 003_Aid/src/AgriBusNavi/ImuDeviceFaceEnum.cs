/*
 * IMU facing values 0 to 3, numbered the same way as the GPlus device-face values.
 */
namespace Aid.AgriBusNavi
{
    public enum ImuDeviceFaceEnum : int
    {
        Front = 0,
        Left = 1,
        Back = 2,
        Right = 3,
    }
}
