using Aid.AgriBusNavi.Sync;
using Aid.Geometry;
using Aid.GeoInfo;

namespace Aid.AgriBusNavi;

/// <summary>
/// A guidance reference line: a GeoInfoItem whose module holds the line's points. Start and end are the points at
/// RefLineStartIndex and RefLineEndIndex (null while unset); the trims shift and turn the line as the driver adjusts
/// it. Directions are in degrees counter-clockwise from north. A changed value marks the item modified for sync.
/// </summary>
public class RefLineItem : GeoInfoItem
{
    public enum RefLineTypeEnum
    {
        Straight,
        Curved,
        Path,
    }

    private string _FieldItemKey = string.Empty;
    private string _FieldName = string.Empty;
    private float _GuidanceInterval;
    private double _Length;
    private double _MinSideOffset;
    private double _MaxSideOffset;
    private float _RefDirection;
    private float _RefDirectionTrim;
    private int _RefLineStartIndex = -1;
    private int _RefLineEndIndex = -1;
    private RefLineTypeEnum _RefLineType;
    private Vector3 _RefPointTrim = Vector3.Zero;

    /// <summary>A new line, to be added on sync; nowMode is the item's ForDemo (AutoDriveModule passes its ForDemo).</summary>
    public RefLineItem(GeoInfoModule mod, string connectUserName, string sessionId, string documentId,
        float guidanceInterval, bool nowMode)
        : base(mod, connectUserName, sessionId, BehaviorOnSyncEnum.Add, BehaviorOnSyncEnum.Add, nowMode, documentId)
    {
        _GuidanceInterval = guidanceInterval;
    }

    /// <summary>ModuleKey of the field the line belongs to (routes made in a field).</summary>
    public string FieldItemKey { get => _FieldItemKey; set => Set(ref _FieldItemKey, value); }
    public string FieldName { get => _FieldName; set => Set(ref _FieldName, value); }
    /// <summary>Distance between neighbouring parallel guide lines, m.</summary>
    public float GuidanceInterval { get => _GuidanceInterval; set => Set(ref _GuidanceInterval, value); }
    /// <summary>Length of the line along its mean direction, m.</summary>
    public double Length { get => _Length; set => Set(ref _Length, value); }
    /// <summary>Smallest and largest side offset of the line's points from its mean direction, m (left positive).</summary>
    public double MinSideOffset { get => _MinSideOffset; set => Set(ref _MinSideOffset, value); }
    public double MaxSideOffset { get => _MaxSideOffset; set => Set(ref _MaxSideOffset, value); }
    public float RefDirection { get => _RefDirection; set => Set(ref _RefDirection, value); }
    public float RefDirectionTrim { get => _RefDirectionTrim; set => Set(ref _RefDirectionTrim, value); }
    public int RefLineStartIndex { get => _RefLineStartIndex; set => Set(ref _RefLineStartIndex, value); }
    public int RefLineEndIndex { get => _RefLineEndIndex; set => Set(ref _RefLineEndIndex, value); }
    public RefLineTypeEnum RefLineType { get => _RefLineType; set => Set(ref _RefLineType, value); }
    public Vector3 RefPointTrim { get => _RefPointTrim; set => Set(ref _RefPointTrim, value); }

    public UtmPoint? RefLineStart => PointAt(RefLineStartIndex);
    public UtmPoint? RefLineEnd => PointAt(RefLineEndIndex);
    public bool RefLineExists => RefLineStart.HasValue && RefLineEnd.HasValue;

    public float TrimmedRefDirection => RefDirection + RefDirectionTrim;
    public UtmPoint? TrimmedRefPoint => RefLineStart + RefPointTrim;

    private UtmPoint? PointAt(int index)
    {
        var shape = Module?.Shape;
        if (shape == null || index < 0 || shape.Count <= index) return null;
        return shape[index].UtmPoint;
    }

    private void Set<T>(ref T field, T value)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value)) SetModified();
        field = value;
    }
}
