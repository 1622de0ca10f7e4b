/*
 * Fix quality levels with implicit values, from 0 for None through 3 for Fixed.
 */
namespace Aid.Messages.AgriBus
{
    public enum GnssMblStatusEnum : int
    {
        None = 0,
        Diff,
        Float,
        Fixed
    }
}
