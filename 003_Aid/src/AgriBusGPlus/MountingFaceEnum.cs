/*
 * Six mounting faces with fixed values 0 to 5, where opposite faces sit in adjacent pairs.
 */
namespace Aid.AgriBusGPlus
{
    /// <summary>
    /// 本機の取付面を示す6面。
    /// </summary>
    public enum MountingFaceEnum : int
    {
        Floor = 0,
        Ceiling = 1,
        Back = 2,
        Front = 3,
        Left = 4,
        Right = 5,
    }
}
