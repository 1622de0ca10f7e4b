/*
 * Checks coordinate conversion and rotation conventions. A point goes from latitude and longitude
 * to UTM and back, across a zone change and through JSON. An attitude's ZYX matrix is read back
 * into its three angles.
 */
using Aid.Geometry;
using Aid.GeoInfo;
using Newtonsoft.Json;

namespace Aid.Tests.GeoInfo;

public class GeometryTests
{
    [Fact]
    public void UtmRoundTripOfAKnownPoint()
    {
        // Tokyo Station: 35.681236 N, 139.767125 E lies in zone 54N at about E 388,400 / N 3,949,300.
        var ll = new LatLonPoint(35.681236, 139.767125, 3.5);
        var utm = ll.ToUtmPoint();
        Assert.Equal(new UtmZone(54, true), utm.Zone);
        Assert.InRange(utm.X, 388_000, 389_000);
        Assert.InRange(utm.Y, 3_949_000, 3_950_000);
        // The back conversion must match to eight decimal places and carry the height through
        // unchanged.
        var back = utm.ToLatLonPoint();
        Assert.Equal(ll.Lat, back.Lat, 8);
        Assert.Equal(ll.Lon, back.Lon, 8);
        Assert.Equal(3.5, back.Z);
        // The same place seen from the next zone is the same place.
        var inZone53 = utm.ChangeZone(new UtmZone(53, true));
        Assert.True((inZone53 - utm).L < 1e-3);
        Assert.Equal(utm, JsonConvert.DeserializeObject<UtmPoint>(JsonConvert.SerializeObject(utm)));
        Assert.Equal(LatLonPoint.Zero, UtmPoint.Zero.ToLatLonPoint());
    }

    [Fact]
    public void HeadingRotationAndEulerMatrixFollowTheConventions()
    {
        // Heading 90 deg counter-clockwise from north points west.
        var west = Matrix3.RotateAroundAxisZ(Math.PI / 2) * Vector3.IdentityY;
        Assert.Equal(-1, west.X, 12);
        Assert.Equal(0, west.Y, 12);
        var att = new Attitude(10, -20, 30);
        var m = att.MatrixZyx;
        // Reading the matrix as ZYX gives the third constructor argument from M21 and M11, the
        // second from M31, and the first from M32 and M33.
        Assert.Equal(30, Math.Atan2(m.M21, m.M11) * 180 / Math.PI, 9);
        Assert.Equal(-20, Math.Asin(-m.M31) * 180 / Math.PI, 9);
        Assert.Equal(10, Math.Atan2(m.M32, m.M33) * 180 / Math.PI, 9);
        var i = m * m.Inverse;
        Assert.Equal(1, i.M11, 12);
        Assert.Equal(0, i.M12, 12);
        Assert.Equal(Vector3.Zero, Vector3.Zero.Normalize());
        Assert.Equal(att.ToString(), Attitude.FromString(att.ToString()).ToString());
        // The tiny middle component checks that the text form keeps enough precision for
        // FromString to give back an equal vector.
        var v = new Vector3(0.1, -2.5e-7, 3);
        Assert.Equal(v, Vector3.FromString(v.ToString()));
    }
}
