using Aid.Utility;

namespace Aid.AgriBusNavi.Guidance;

// Older names of the angle constants (Aid.Utility.Calc) and the clock (Aid.Utility.Common.DateTimeProxy) that the
// path creators and the tractor simulation still use.
internal static class Common
{
    public const double DegToRadC = Calc.DegreeToRadian;
    public const double RadToDegC = Calc.RadianToDegree;
    public const double PiC = Math.PI;

    public static class DateTimeProxy
    {
        public static DateTime Now => Aid.Utility.Common.DateTimeProxy.Now;
    }
}

internal static class UnitConvert
{
    public const double DegToRad = Calc.DegreeToRadian;
}
