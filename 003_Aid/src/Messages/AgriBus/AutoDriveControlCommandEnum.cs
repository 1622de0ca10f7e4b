/*
 * On/off command where 3 means don't care and value 2 has no name.
 */
namespace Aid.Messages.AgriBus
{
    public enum AutoDriveControlCommandEnum : int
    {
        Off = 0,
        On = 1,
        DontCare = 3
    }
}
