/*
 * Kinds of steering hardware: steer units take values 0 to 6, and robot types start at 32.
 */
namespace Aid.Messages.AgriBus
{
    public enum AutoDriveSteerTypeEnum : int
    {
        None = 0,
        Mam = 1,
        Hexagon = 2,
        IsoDanfoss = 3,
        KeyaRevA = 4,
        KeyaRevB = 5,
        KeyaRevC = 6,

        KubotaRobot = 32,
        YamahaRobot = 33,
    }
}
