/*
 * Defines one shared NumericAttributeInfo for each numeric attribute of an auto-drive path and
 * exposes them both as named static properties and as a lookup by name. The static constructor
 * builds every entry once, before any member is first used, and registers the same instances in
 * the dictionary, so a property and its dictionary entry refer to one object.
 */
using System.Collections.Generic;
using Aid.GeoInfo;

namespace Aid.TelvoViaNavi.Guidance;

public static class AutoDrivePathNumericAttributeInfo
{
    /// <summary>
    /// Each property has a private setter, so only the static constructor below assigns it, and
    /// callers read the shared instance.
    /// </summary>
    public static NumericAttributeInfo DirectionInfo { get; private set; }

    public static NumericAttributeInfo ImplementSwitchInfo { get; private set; }

    public static NumericAttributeInfo TargetPointLockInfo { get; private set; }

    public static NumericAttributeInfo CurvatureInfo { get; private set; }

    public static NumericAttributeInfo DrivingModeInfo { get; private set; }

    public static NumericAttributeInfo ForcedPauseInfo { get; private set; }

    public static NumericAttributeInfo HeadingInfo { get; private set; }

    public static NumericAttributeInfo SideOffsetOfCurveInfo { get; private set; }

    public static NumericAttributeInfo NextSideOffsetOfCurveInfo { get; private set; }

    public static NumericAttributeInfo DistanceTotalInPathInfo { get; private set; }

    public static NumericAttributeInfo NextDistanceTotalInPathInfo { get; private set; }

    /// <summary>
    /// Keyed by each entry's Name. The getter returns the same dictionary every time, so callers
    /// can read it but can also add or remove entries, and that change is seen by every other user.
    /// </summary>
    public static Dictionary<string, NumericAttributeInfo> NumericAttriuteSettings { get; } = [];

    static AutoDrivePathNumericAttributeInfo()
    {
        // The fifth argument runs 0 to 10 in construction order, while the sixth runs 1006 to 1010
        // for these first five entries and 1000 to 1005 for the rest.
        HeadingInfo = new NumericAttributeInfo("Heading", "°", "0.0", "作業方向を示します。", 0, 1006);
        SideOffsetOfCurveInfo = new NumericAttributeInfo("SideOffsetOfCurve", "m", "0.00", "曲線ガイダンス基準線のための基準線からの左右方向のオフセット。", 1, 1007);
        NextSideOffsetOfCurveInfo = new NumericAttributeInfo("NextSideOffsetOfCurve", "", "", "", 2, 1008);
        DistanceTotalInPathInfo = new NumericAttributeInfo("DistanceTotalInPath", "", "", "", 3, 1009);
        NextDistanceTotalInPathInfo = new NumericAttributeInfo("NextDistanceTotalInPath", "", "", "", 4, 1010);
        DirectionInfo = new NumericAttributeInfo("Direction", "", "0", "前後進の状態を示します。", 5, 1000);
        ImplementSwitchInfo = new NumericAttributeInfo("ImplementSwitch", "", "0", "作業機の動作状態を示します。", 6, 1001);
        TargetPointLockInfo = new NumericAttributeInfo("TargetPointLock", "", "0", "当該地点を通過するまで目標位置を延長線上に固定するかどうかを示します。", 7, 1002);
        CurvatureInfo = new NumericAttributeInfo("Curvature", "", "", "", 8, 1003);
        DrivingModeInfo = new NumericAttributeInfo("DrivingMode", "", "", "", 9, 1004);
        ForcedPauseInfo = new NumericAttributeInfo("ForcedPause", "", "", "", 10, 1005);

        // Add throws on a repeated key, so two entries with the same Name would make the static
        // constructor fail and leave the whole type unusable from then on.
        NumericAttriuteSettings.Add(HeadingInfo.Name, HeadingInfo);
        NumericAttriuteSettings.Add(SideOffsetOfCurveInfo.Name, SideOffsetOfCurveInfo);
        NumericAttriuteSettings.Add(NextSideOffsetOfCurveInfo.Name, NextSideOffsetOfCurveInfo);
        NumericAttriuteSettings.Add(DistanceTotalInPathInfo.Name, DistanceTotalInPathInfo);
        NumericAttriuteSettings.Add(NextDistanceTotalInPathInfo.Name, NextDistanceTotalInPathInfo);
        NumericAttriuteSettings.Add(DirectionInfo.Name, DirectionInfo);
        NumericAttriuteSettings.Add(ImplementSwitchInfo.Name, ImplementSwitchInfo);
        NumericAttriuteSettings.Add(TargetPointLockInfo.Name, TargetPointLockInfo);
        NumericAttriuteSettings.Add(CurvatureInfo.Name, CurvatureInfo);
        NumericAttriuteSettings.Add(DrivingModeInfo.Name, DrivingModeInfo);
        NumericAttriuteSettings.Add(ForcedPauseInfo.Name, ForcedPauseInfo);
    }
}
