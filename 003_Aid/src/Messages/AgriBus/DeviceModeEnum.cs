/*
 * Device roles starting at 1: rover, base and mobile base; value 0 has no name.
 */
namespace Aid.Messages.AgriBus
{
    public enum DeviceModeEnum : int
    {
        Rover = 1,
        Base = 2,
        MOBILE_BASE = 3,
    }
}
