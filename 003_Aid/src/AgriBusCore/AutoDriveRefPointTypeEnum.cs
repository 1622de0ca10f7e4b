/*
 * Selects one of two reference points, the tractor point (0) or the rear implement center (1).
 */
namespace Aid.AgriBusCore
{
    public enum AutoDriveRefPointTypeEnum : int
    {
        TractorRefPoint = 0,
        RearImplementCenter = 1,
    }
}
