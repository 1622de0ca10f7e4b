/*
 * Signed turn direction: left is +1, right is −1 and no turn is 0.
 */
namespace Aid.AgriBusCore
{
    public enum TurnDirectionEnum : int
    {
        None = 0,
        TurnLeft = 1,
        TurnRight = -1,
    }
}
