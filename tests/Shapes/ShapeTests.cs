/*
 * xUnit tests for the shape geometry and the TSV module file format. Every point is placed by an
 * east/north offset from one UTM origin, so the expected areas, distances and averages can be
 * worked out by hand. The tests cover the sign of polygon area and point-in-polygon, projection
 * onto a polyline, polygon inset, attribute statistics as points change, copying attribute values
 * by name, and the TSV round trip and the inputs it refuses.
 */
using Aid.AgriBusNavi;
using Aid.Geometry;
using Aid.GeoInfo;

namespace Aid.Tests.Shapes;

public class ShapeTests
{
    /// <summary>
    /// Zone 54 north, with the easting at the zone's central meridian; all test points sit near
    /// here.
    /// </summary>
    private static readonly UtmPoint Origin = new(500_000, 4_750_000, 0, new UtmZone(54, true));

    /// <summary>
    /// Offsets are in metres along east and north, which is why the areas below read as square
    /// metres.
    /// </summary>
    private static UtmPoint At(double east, double north) => Origin + new Vector3(east, north, 0);

    /// <summary>
    /// Corners are added in the order given, so that order sets the winding and therefore the sign
    /// of `AreaXY`.
    /// </summary>
    private static T Make<T>(params (double e, double n)[] corners) where T : Shape, new()
    {
        var shape = new T();
        foreach (var (e, n) in corners) shape.AddNew(At(e, n));
        return shape;
    }

    // An L: 200 x 60 with an 80 x 90 arm to the north; area 19200 m2.
    private static readonly (double, double)[] LShape = { (0, 0), (200, 0), (200, 60), (80, 60), (80, 150), (0, 150) };

    [Fact]
    public void ConcavePolygonAreaAndPointInPolygon()
    {
        // The corners run counterclockwise, giving +19200 (200*60 + 80*90); the reversed order
        // runs clockwise and gives -19200.
        var field = Make<Polygon>(LShape);
        Assert.Equal(19200, field.AreaXY, 6);
        Assert.Equal(-19200, Make<Polygon>(LShape.Reverse().ToArray()).AreaXY, 6);

        var boundary = new VectorizedPolygon(field, false);
        Assert.True(boundary.Contains(At(40, 100)));   // in the arm
        Assert.True(boundary.Contains(At(150, 30)));   // in the base
        // (150,100) lies inside the 200 x 150 bounding box but in the cut-out where x > 80 and y >
        // 60, so a box test alone would wrongly accept it.
        Assert.False(boundary.Contains(At(150, 100))); // in the notch, inside the bounding box
        Assert.False(boundary.Contains(At(-1, 30)));

        // IsIncludedIn asks for every point inside.
        Assert.True(Make<Points>((10, 10), (40, 140), (190, 50)).IsIncludedIn(field));
        // (150,100) falls in the notch, so one outside point fails the whole set.
        Assert.False(Make<Points>((10, 10), (150, 100)).IsIncludedIn(field));
    }

    [Fact]
    public void PolylineNearestPointAndDistanceAlongIt()
    {
        var line = Make<Polyline>((0, 0), (100, 0), (100, 100));
        // From (60,10) the vertices lie about 60.8, 41.2 and 98.5 m away, so the nearest is the
        // middle one. `Same` checks that the stored instance comes back, not a copy.
        Assert.Same(line[1], line.GetNearestPoint(At(60, 10)));

        var v = new VectorizedPolyline(line, false);
        // (110,30) projects onto segment 1, from (100,0) to (100,100), at 30 of its 100 m. That
        // gives ratio 0.3, a 10 m sideways offset, and a distance along the line of 100 + 30 =
        // 130.
        v.GetNearestPointIndex(v.GetVectoredPointOf(At(110, 30)), 0, v.Count - 1, 1, false,
            out int index, out double ratio, out Vector3 offset);
        Assert.Equal(1, index);
        Assert.Equal(0.3, ratio, 9);
        Assert.Equal(10, offset.L, 9);
        Assert.Equal(130, v.GetDistance(index, ratio), 9);

        // (60,-10) projects onto segment 0 at ratio 0.6, which is 60 m along the line.
        v.GetNearestPointIndex(v.GetVectoredPointOf(At(60, -10)), 0, v.Count - 1, 1, false, out index, out ratio, out _);
        Assert.Equal(60, v.GetDistance(index, ratio), 9);
        Assert.True((v.GetPositionFromDistance(130) - v.GetVectoredPointOf(At(100, 30))).L < 1e-9);
    }

    [Fact]
    public void OffsetPolygonInsetsBothWindings()
    {
        // The same negative offset must shrink the polygon whichever way its corners wind.
        foreach (var corners in new[] { LShape, LShape.Reverse().ToArray() })
        {
            var field = Make<Polygon>(corners);
            var inset = new VectorizedPolygon(field, false).GetOffsetPolygon(-5)!.CreatePolygon();
            // The inset is a 190 x 50 base plus a 70 x 90 arm: 9500 + 6300 = 15800. `Abs` is used
            // because the result's winding is not pinned down.
            Assert.Equal(15800, Math.Abs(inset.AreaXY), 6);
            Assert.True(inset.IsIncludedIn(field));
            Assert.Contains(inset.Cast<GeoPoint>(), p => (p.UtmPoint - At(75, 55)).L < 1e-6); // the inner corner
        }
        // Three collinear corners enclose no area, so no offset polygon is produced.
        Assert.Null(new VectorizedPolygon(Make<Polygon>((0, 0), (10, 0), (20, 0)), false).GetOffsetPolygon(-1));
    }

    [Fact]
    public void StatisticsFollowAddChangeAndRemove()
    {
        var shape = new Points();
        var info = shape.AddNumericAttributeInfo("Yield", "t/ha", "0.0", "Yield", 0, 0);
        var points = new[] { (0.0, 2f), (10.0, 4f), (20.0, 6f) }.Select(p =>
        {
            var g = shape.AddNew(At(p.Item1, 0));
            shape.SetNumericAttributeValue(g, info, p.Item2);
            return g;
        }).ToArray();
        var stat = info.StatInfo;
        // The values 2, 4 and 6 give a mean of 4.
        Assert.Equal((3, 2f, 6f, 4f), (stat.Count, stat.MinValue, stat.MaxValue, stat.Average));
        // The deviation is the population form: sqrt((4 + 0 + 4) / 3).
        Assert.Equal(Math.Sqrt(8.0 / 3), stat.Stdev, 5);
        // The mean easting of 0, 10 and 20 is 10.
        Assert.Equal(10, shape.AverageUtmPoint.X - Origin.X, 9);

        shape.SetNumericAttributeValue(points[0], info, 8);   // 8, 4, 6
        Assert.Equal((4f, 8f, 6f), (stat.MinValue, stat.MaxValue, stat.Average));
        points[2].UtmPoint = At(50, 0);                       // x 0, 10, 50
        // Moving a point that belongs to the shape updates the shape's average: (0 + 10 + 50) / 3
        // = 20.
        Assert.Equal(20, shape.AverageUtmPoint.X - Origin.X, 9);

        shape.Remove(points[0]);                              // 4, 6 at x 10, 50
        // After removal the stats cover only 4 and 6, giving a mean of 5 and a population
        // deviation of 1.
        Assert.Equal((2, 4f, 6f, 5f), (stat.Count, stat.MinValue, stat.MaxValue, stat.Average));
        Assert.Equal(1, stat.Stdev, 5);
        Assert.Equal(30, shape.AverageUtmPoint.X - Origin.X, 9);
        Assert.Equal(10, shape.MinUtmPoint.X - Origin.X, 9);

        points[0].UtmPoint = At(1000, 0);                     // a removed point no longer moves the shape
        shape.Add(points[1]);                                 // a point already in the shape is not added again
        Assert.Equal(2, shape.Count);
        Assert.Equal(30, shape.AverageUtmPoint.X - Origin.X, 9);
    }

    // A point copied from another shape keeps each value under its own attribute, whatever order the caller's
    // attribute table lists them in.
    [Fact]
    public void AddCopiesAttributeValuesUnderTheirNames()
    {
        var source = new Points();
        var a = source.AddNumericAttributeInfo("A", "", "0", "A", 0, 0);
        var b = source.AddNumericAttributeInfo("B", "", "0", "B", 1, 1);
        var point = source.AddNew(At(0, 0));
        source.SetNumericAttributeValue(point, a, 1);
        source.SetNumericAttributeValue(point, b, 2);
        var target = new Points();
        target.AddNumericAttributeInfoFrom(a);
        target.AddNumericAttributeInfoFrom(b);

        var copy = new GeoPoint(point);
        // The map lists B before A, and the target added A first. A match by position would swap
        // the values, so they must be matched by name.
        target.Add(copy, new Dictionary<string, NumericAttributeInfo> { ["B"] = b, ["A"] = a }, source.GetNumericAttributes(point), out _);

        Assert.Equal((1f, 2f), (target.GetNumericAttributeValueFromName(copy, "A"), target.GetNumericAttributeValueFromName(copy, "B")));
    }

    private static string ExportText(GeoInfoModule module)
    {
        // The exported text is returned as a string so tests can edit it and feed it back through
        // `Import`.
        var writer = new StringWriter();
        new TsvGeoInfoModuleFileHandler().Export(writer, module, true);
        return writer.ToString();
    }

    private static List<GeoInfoModule> Import(string text) =>
        new TsvGeoInfoModuleFileHandler().Import(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));

    [Fact]
    public void TsvExportImportRoundTrip()
    {
        // Exporting the parent module also writes its child route, so the read-back list holds
        // both, parent first.
        var field = new GeoInfoModule(Make<Polygon>(LShape)) { Name = "North field", Caption = "L" };
        var attrs = new Dictionary<string, NumericAttributeInfo>
        {
            { "Speed", new NumericAttributeInfo("Speed", "km/h", "0.0", "Speed", 0, 1) },
            { "Width", new NumericAttributeInfo("Width", "m", "0.00", "", 1, 0) },
        };
        var route = new Polyline(attrs);
        foreach (var (e, speed, width) in new[] { (0.0, 4.5f, 3f), (50.0, 7.25f, 3f), (90.0, 6f, 2.5f) })
        {
            // Each point is set by latitude/longitude, which tests that both coordinate forms
            // survive the round trip exactly.
            route.Add(new GeoPoint { LatLonPoint = At(e, 30).ToLatLonPoint() }, attrs,
                new Dictionary<NumericAttributeInfo, float> { { attrs["Speed"], speed }, { attrs["Width"], width } });
        }
        var track = new GeoInfoModule(route) { Name = "Route", Parent = field };

        string path = Path.GetTempFileName();
        try
        {
            new TsvGeoInfoModuleFileHandler().Export(path, field, true);
            var read = new TsvGeoInfoModuleFileHandler().Import(File.OpenRead(path));

            Assert.Equal(2, read.Count);
            Assert.Equal((field.Key, "North field", "L"), (read[0].Key, read[0].Name, read[0].Caption));
            Assert.Equal(19200, ((Polygon)read[0].Shape).AreaXY, 6);
            var back = Assert.IsType<Polyline>(read[1].Shape);
            Assert.Equal(track.Key, read[1].Key);
            for (int i = 0; i < route.Count; i++)
            {
                Assert.Equal(route[i].UtmPoint, back[i].UtmPoint);
                Assert.Equal(route[i].LatLonPoint, back[i].LatLonPoint);
                Assert.Equal(route.GetNumericAttributeValueFromName(route[i], "Speed"), back.GetNumericAttributeValueFromName(back[i], "Speed"));
                Assert.Equal(route.GetNumericAttributeValueFromName(route[i], "Width"), back.GetNumericAttributeValueFromName(back[i], "Width"));
            }
            // The statistics are rebuilt on import: (4.5 + 7.25 + 6) / 3 = 5.916667.
            Assert.Equal(5.916667f, back.GetNumericAttributeInfo("Speed").StatInfo.Average, 5);
            Assert.Equal(field.ToString(), read[0].ToString());
            Assert.Equal(track.ToString(), read[1].ToString());
        }
        finally
        {
            // The temp file is removed even when an assert fails.
            File.Delete(path);
        }
    }

    [Fact]
    public void MalformedTsvIsRefused()
    {
        var shape = new Points(new Dictionary<string, NumericAttributeInfo>
            { { "Speed", new NumericAttributeInfo("Speed", "km/h", "0.0", "", 0, 0) } });
        shape.AddNew(At(1, 2));
        string text = ExportText(new GeoInfoModule(shape));
        Assert.Single(Import(text));

        // A point value that is not a number.
        int row = text.LastIndexOf("\t54N\t", StringComparison.Ordinal) + 5;
        Assert.Throws<FormatException>(() => Import(text[..row] + "fast" + text[text.IndexOf('\r', row)..]));
        // A UTM zone that is not one.
        Assert.Throws<FormatException>(() => Import(text.Replace("\t54N", "\t54X")));
        // A text that is no module block.
        Assert.Throws<FormatException>(() => Import("Lat\tLon\r\n35.1\t139.2\r\n\r\n"));
    }
}
