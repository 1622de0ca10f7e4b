/*
 * Holds one named IMU configuration: the data source, how the unit is mounted, its mounting
 * attitude and gyro drift, the low-pass filter ratios for accelerometer and gyro, and whether
 * positions are interpolated. The two Attitude values are JSON-ignored and serialized through text
 * properties. OverWriteWith copies all of these settings from another item of the same type, and
 * RestoreFactorySettings resets all of them. OnVersionChanged turns interpolation back on for
 * items saved at an older version code.
 */
using Aid.Geometry;
using Newtonsoft.Json;

namespace Aid.AgriBusNavi;

[FetchOrder("ORDER BY Name")]
public class ImuSettingsItem : SettingsItem
{
    public const string TableName = "ImuSettingsItems";
    public const string FetchOrder = "ORDER BY Name";
    public const ImuSourceEnum DefaultImuSource = ImuSourceEnum.None;
    /// <summary>
    /// Filter ratios start at 0.25, and RestoreFactorySettings writes these constants back.
    /// </summary>
    public const double DefaultAccelLowPassFilterRatio = 0.25;
    public const double DefaultGyroLowPassFilterRatio = 0.25;
    public const bool DefaultPositionInterpolate = true;

    public override int VersionCode { get; set; }
    public ImuSourceEnum ImuSource { get; set; }
    /// <summary>
    /// MountingFace and DeviceFace have no initializer, so a new item holds each enum's zero value
    /// until RestoreFactorySettings sets them to Floor and Front.
    /// </summary>
    public ImuMountingFaceEnum MountingFace { get; set; }
    public ImuDeviceFaceEnum DeviceFace { get; set; }

    /// <summary>
    /// Stored only through MountingAttitudeAsText, using Attitude.ToString and Attitude.FromString.
    /// GyroDrift works the same way through GyroDriftAsText.
    /// </summary>
    [JsonIgnore]
    public Attitude MountingAttitude { get; set; } = Attitude.Zero;

    [JsonIgnore]
    public Attitude GyroDrift { get; set; } = Attitude.Zero;

    public string MountingAttitudeAsText
    {
        get
        {
            return MountingAttitude.ToString();
        }
        set
        {
            MountingAttitude = Attitude.FromString(value);
        }
    }

    public string GyroDriftAsText
    {
        get
        {
            return GyroDrift.ToString();
        }
        set
        {
            GyroDrift = Attitude.FromString(value);
        }
    }

    public double AccelLowPassFilterRatio { get; set; } = DefaultAccelLowPassFilterRatio;
    public double GyroLowPassFilterRatio { get; set; } = DefaultGyroLowPassFilterRatio;
    public bool PositionInterpolate { get; set; } = DefaultPositionInterpolate;

    public ImuSettingsItem()
    {
    }

    public ImuSettingsItem(bool forDemo) : base(forDemo)
    {
    }

    public override void Update()
    {
    }

    public override void Validate()
    {
    }

    /// <summary>
    /// item must be an ImuSettingsItem. Any other type throws InvalidCastException at the first
    /// cast, after OverWriteExceptIdWith has already copied the base fields.
    /// </summary>
    public override void OverWriteWith(SettingsItem item)
    {
        OverWriteExceptIdWith(item);
        ImuSource = ((ImuSettingsItem)item).ImuSource;
        MountingFace = ((ImuSettingsItem)item).MountingFace;
        DeviceFace = ((ImuSettingsItem)item).DeviceFace;
        MountingAttitude = ((ImuSettingsItem)item).MountingAttitude;
        GyroDrift = ((ImuSettingsItem)item).GyroDrift;
        AccelLowPassFilterRatio = ((ImuSettingsItem)item).AccelLowPassFilterRatio;
        GyroLowPassFilterRatio = ((ImuSettingsItem)item).GyroLowPassFilterRatio;
        PositionInterpolate = ((ImuSettingsItem)item).PositionInterpolate;
    }

    public override void RestoreFactorySettings()
    {
        ImuSource = DefaultImuSource;
        MountingFace = ImuMountingFaceEnum.Floor;
        DeviceFace = ImuDeviceFaceEnum.Front;
        MountingAttitude = Attitude.Zero;
        GyroDrift = Attitude.Zero;
        AccelLowPassFilterRatio = DefaultAccelLowPassFilterRatio;
        GyroLowPassFilterRatio = DefaultGyroLowPassFilterRatio;
        PositionInterpolate = DefaultPositionInterpolate;
    }

    /// <summary>
    /// The check uses the stored VersionCode, not currentVersionCode. An item saved with code 223
    /// or lower has PositionInterpolate forced to true, while one saved with 224 keeps its value.
    /// VersionCode itself is not changed here.
    /// </summary>
    public override void OnVersionChanged(int currentVersionCode)
    {
        if (VersionCode <= 223)
        {
            PositionInterpolate = DefaultPositionInterpolate;
        }
    }
}
