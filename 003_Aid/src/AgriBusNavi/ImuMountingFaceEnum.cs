/*
 * IMU mounting faces 0 to 5, which match the GPlus mounting-face numbering value for value.
 */
namespace Aid.AgriBusNavi
{
    public enum ImuMountingFaceEnum : int
    {
        Floor = 0,
        Ceiling = 1,
        Back = 2,
        Front = 3,
        Left = 4,
        Right = 5,
    }
}
