/*
 * Checks two sides of the guidance settings items: copying and factory-resetting an implement, and
 * the JSON round trip of the vector and attitude properties. Both tests compare whole serialized
 * objects or value tuples, so one assertion covers many properties at once.
 */
using Aid.AgriBusNavi;
using Aid.Geometry;
using Newtonsoft.Json;

namespace Aid.Tests.Guidance;

public class SettingsItemTests
{
    // A copy takes every setting, the section setup included, and keeps its own id; a factory reset returns the
    // implement to one 10 m section at the rear.
    [Fact]
    public void ImplementSettingsOverWriteWithAndRestoreFactorySettings()
    {
        // Almost every property gets a value other than its default, so any field the copy skips
        // shows up as a difference in the serialized text.
        var source = new ImplementSettingsItem
        {
            Id = "a", Name = "Harrow", ImplementType = ImplementTypeEnum.FrontHitchDirectMount, GuidanceInterval = 5.8f, WorkWidth = 6,
            ImplementCenter = new Vector3(0.2, -1.5, 0), NumOfSections = 3, ShowOverlappedSections = true,
            UseSectionControl = true, ControlOnDelayTime = 0.4f, ControlOffDelayTime = 0.2f, OverlapThresholdOfSectionOn = 30,
            LastModifiedDateTime = new DateTime(2024, 5, 1, 8, 0, 0),
        };
        (source.SectionWidth0, source.SectionWidth1, source.SectionWidth2) = (2, 2, 2);
        // The copy starts with nothing but its own id, so every other matching value must have
        // come from OverWriteWith.
        var copy = new ImplementSettingsItem { Id = "b" };

        copy.OverWriteWith(source);

        Assert.Equal("b", copy.Id);
        // Rewriting the source's id in its JSON lets one string comparison check every serialized
        // property except Id; the replaced text occurs only in the Id field, since Name is
        // "Harrow".
        Assert.Equal(JsonConvert.SerializeObject(source).Replace("\"Id\":\"a\"", "\"Id\":\"b\""), JsonConvert.SerializeObject(copy));
        // The width list is longer than NumOfSections: the three 2 m sections are copied and the
        // fourth entry stays 0.
        Assert.Equal(new[] { 2f, 2f, 2f, 0f }, copy.SectionWidthList.Take(4));

        copy.RestoreFactorySettings();

        // The reset is checked as a tuple: default type, 10 m interval and width, centre at the
        // origin, one section, overlap display off.
        Assert.Equal(
            (ImplementSettingsItem.DefaultImplementType, 10f, 10f, Vector3.Zero, 1, false),
            (copy.ImplementType, copy.GuidanceInterval, copy.WorkWidth, copy.ImplementCenter, copy.NumOfSections, copy.ShowOverlappedSections));
        // The name is not part of the factory settings and survives the reset.
        Assert.Equal("Harrow", copy.Name);
    }

    // Vectors and attitudes are stored as text in the settings documents and come back unchanged.
    [Fact]
    public void VectorAndAttitudeSettingsRoundTripThroughTheirText()
    {
        // The components mix signs, zeros and fractions, so the text form has to keep both the
        // sign and the decimals.
        var vehicle = new VehicleSettingsItem
        {
            GnssAntennaPosition = new Vector3(0.125, 1.75, 2.8), RearHitchRefPosition = new Vector3(0, -1.2, 0.45),
            FrontHitchRefPosition = new Vector3(0, 2.9, 0.5), TrailerTowingPosition = new Vector3(0, -1.4, 0.4), WheelBase = 2.45f,
        };
        // The drift values are small fractions, so any rounding in the text form would change
        // them.
        var imu = new ImuSettingsItem { MountingAttitude = new Attitude(1.5, -0.25, 90), GyroDrift = new Attitude(0.001, -0.002, 0.0125) };

        // Each item goes through a full serialize and deserialize with Newtonsoft defaults.
        var vehicleBack = JsonConvert.DeserializeObject<VehicleSettingsItem>(JsonConvert.SerializeObject(vehicle));
        var imuBack = JsonConvert.DeserializeObject<ImuSettingsItem>(JsonConvert.SerializeObject(imu));

        Assert.Equal(
            (vehicle.GnssAntennaPosition, vehicle.RearHitchRefPosition, vehicle.FrontHitchRefPosition, vehicle.TrailerTowingPosition, vehicle.WheelBase),
            (vehicleBack.GnssAntennaPosition, vehicleBack.RearHitchRefPosition, vehicleBack.FrontHitchRefPosition, vehicleBack.TrailerTowingPosition, vehicleBack.WheelBase));
        // Attitudes are compared exactly by their X, Y and Z components.
        Assert.Equal((imu.MountingAttitude.X, imu.MountingAttitude.Y, imu.MountingAttitude.Z), (imuBack.MountingAttitude.X, imuBack.MountingAttitude.Y, imuBack.MountingAttitude.Z));
        Assert.Equal((imu.GyroDrift.X, imu.GyroDrift.Y, imu.GyroDrift.Z), (imuBack.GyroDrift.X, imuBack.GyroDrift.Y, imuBack.GyroDrift.Z));
    }
}
