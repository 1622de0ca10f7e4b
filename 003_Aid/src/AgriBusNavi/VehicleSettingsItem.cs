/*
 * Holds one named vehicle configuration: which hitches and towing are enabled, the positions of
 * the GNSS antenna, the front and rear hitch reference points and the trailer towing point, the
 * wheelbase, and a multi-antenna GNSS heading offset. The four positions are JSON-ignored and
 * serialized as text through Vector3.ToString and Vector3.FromString. OverWriteWith copies every
 * setting except the base identifier. RestoreFactorySettings writes back the same values that the
 * property initializers give a new item.
 */
using Aid.Geometry;
using Newtonsoft.Json;

namespace Aid.AgriBusNavi;

[FetchOrder("ORDER BY Name")]
public class VehicleSettingsItem : SettingsItem
{
    public const string TableName = "VehicleSettingsItems";
    public const string FetchOrder = "ORDER BY Name";
    public const ImuSourceEnum DefaultImuSource = ImuSourceEnum.None;
    public const float DefaultWheelBase = 3.0f;
    public override int VersionCode { get; set; }
    public bool FrontHitchEnabled { get; set; }
    /// <summary>
    /// RearHitchEnabled and TractorTowingEnabled start true and FrontHitchEnabled starts false.
    /// RestoreFactorySettings writes these same three values.
    /// </summary>
    public bool RearHitchEnabled { get; set; } = true;
    public bool TractorTowingEnabled { get; set; } = true;

    /// <summary>
    /// No initializer, so each of the four positions starts at the default of Vector3, which is
    /// also what RestoreFactorySettings writes.
    /// </summary>
    [JsonIgnore]
    public Vector3 GnssAntennaPosition { get; set; }

    [JsonIgnore]
    public Vector3 FrontHitchRefPosition { get; set; }

    [JsonIgnore]
    public Vector3 RearHitchRefPosition { get; set; }

    [JsonIgnore]
    public Vector3 TrailerTowingPosition { get; set; }

    /// <summary>
    /// Starts at 3.0, and RestoreFactorySettings sets it back to 3.0.
    /// </summary>
    public float WheelBase { get; set; } = DefaultWheelBase;

    /// <summary>
    /// Starts at 0, and RestoreFactorySettings sets it back to 0.
    /// </summary>
    public float MultiAntennaGnssHeadingOffset { get; set; }

    /// <summary>
    /// Serialized text form of GnssAntennaPosition; the three properties after it do the same for
    /// the other positions. Writing any of them replaces the whole vector with the parsed value.
    /// </summary>
    public string GnssAntennaPositionAsText
    {
        get
        {
            return GnssAntennaPosition.ToString();
        }
        set
        {
            GnssAntennaPosition = Vector3.FromString(value);
        }
    }

    public string FrontHitchRefPositionAsText
    {
        get
        {
            return FrontHitchRefPosition.ToString();
        }
        set
        {
            FrontHitchRefPosition = Vector3.FromString(value);
        }
    }

    public string RearHitchRefPositionAsText
    {
        get
        {
            return RearHitchRefPosition.ToString();
        }
        set
        {
            RearHitchRefPosition = Vector3.FromString(value);
        }
    }

    public string TrailerTowingPositionAsText
    {
        get
        {
            return TrailerTowingPosition.ToString();
        }
        set
        {
            TrailerTowingPosition = Vector3.FromString(value);
        }
    }

    public VehicleSettingsItem()
    {
    }

    public VehicleSettingsItem(bool forDemo) : base(forDemo)
    {
    }

    public override void Update()
    {
    }

    public override void Validate()
    {
    }

    /// <summary>
    /// item must be a VehicleSettingsItem. Any other type throws InvalidCastException at the first
    /// cast, after the base fields have already been copied.
    /// </summary>
    public override void OverWriteWith(SettingsItem item)
    {
        OverWriteExceptIdWith(item);
        FrontHitchEnabled = ((VehicleSettingsItem)item).FrontHitchEnabled;
        RearHitchEnabled = ((VehicleSettingsItem)item).RearHitchEnabled;
        TractorTowingEnabled = ((VehicleSettingsItem)item).TractorTowingEnabled;
        GnssAntennaPosition = ((VehicleSettingsItem)item).GnssAntennaPosition;
        FrontHitchRefPosition = ((VehicleSettingsItem)item).FrontHitchRefPosition;
        RearHitchRefPosition = ((VehicleSettingsItem)item).RearHitchRefPosition;
        TrailerTowingPosition = ((VehicleSettingsItem)item).TrailerTowingPosition;
        WheelBase = ((VehicleSettingsItem)item).WheelBase;
        MultiAntennaGnssHeadingOffset = ((VehicleSettingsItem)item).MultiAntennaGnssHeadingOffset;
    }

    public override void RestoreFactorySettings()
    {
        FrontHitchEnabled = false;
        RearHitchEnabled = true;
        TractorTowingEnabled = true;
        GnssAntennaPosition = default;
        FrontHitchRefPosition = default;
        RearHitchRefPosition = default;
        TrailerTowingPosition = default;
        WheelBase = DefaultWheelBase;
        MultiAntennaGnssHeadingOffset = 0;
    }

    /// <summary>
    /// Empty, so a version change leaves every loaded value as it is.
    /// </summary>
    public override void OnVersionChanged(int currentVersionCode)
    {

    }
}
