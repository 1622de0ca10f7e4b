/*
 * Implement hookup types with implicit values 0 to 2: rear hitch, front hitch and trailer.
 */
namespace Aid.AgriBusNavi
{
    public enum ImplementTypeEnum : int
    {
        RearrHitchDirectMount,
        FrontHitchDirectMount,
        TrailerMounted,
    }
}
