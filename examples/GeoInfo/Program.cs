// GeoInfo shapes: a field polygon and a route polyline made from lat/lon points, their area, containment, crossing,
// an inset boundary, attribute statistics, and a TSV file written and read back.
using Aid.AgriBusNavi;
using Aid.Geometry;
using Aid.GeoInfo;

// Lat/lon of a point so many metres east and north of a field corner near Obihiro (zone 54N).
UtmPoint corner = new LatLonPoint(42.9, 143.2, 80).ToUtmPoint();
LatLonPoint At(double east, double north) => (corner + new Vector3(east, north, 0)).ToLatLonPoint();

// An L-shaped field, counter-clockwise: 200 m x 60 m with an 80 m x 90 m arm to the north.
var field = new Polygon();
foreach (var (e, n) in new[] { (0.0, 0.0), (200.0, 0.0), (200.0, 60.0), (80.0, 60.0), (80.0, 150.0), (0.0, 150.0) })
{
    field.AddNew(At(e, n));
}
Console.WriteLine($"Field: {field.Count} corners in zone {field.RefPoint.UtmPoint.Zone}, area {field.AreaXY:F1} m2");

var boundary = new VectorizedPolygon(field, false);
foreach (var (name, e, n) in new[] { ("in the arm", 40.0, 100.0), ("in the notch", 150.0, 100.0) })
{
    Console.WriteLine($"Point {name} ({e}, {n}) inside: {boundary.Contains(At(e, n).ToUtmPoint())}");
}

// A route with a speed per point; one run crosses the field, the other stays in the notch.
var speedInfo = new NumericAttributeInfo("Speed", "km/h", "0.0", "Driving speed", 0, 0);
var attributeInfo = new Dictionary<string, NumericAttributeInfo> { { speedInfo.Name, speedInfo } };
var route = new Polyline(attributeInfo);
foreach (var (e, n, speed) in new[] { (-20.0, 30.0, 4.0f), (220.0, 30.0, 8.5f), (220.0, 100.0, 6.0f), (120.0, 100.0, 7.5f) })
{
    var point = new GeoPoint { LatLonPoint = At(e, n) };
    route.Add(point, attributeInfo, new Dictionary<NumericAttributeInfo, float> { { speedInfo, speed } });
}
var notchRun = new Polyline();
notchRun.AddNew(At(120, 80));
notchRun.AddNew(At(180, 140));
Console.WriteLine($"Route crosses the boundary: {new VectorizedPolyline(route, field.RefPoint.UtmPoint, true).Intersects(boundary)}");
Console.WriteLine($"Notch run crosses the boundary: {new VectorizedPolyline(notchRun, field.RefPoint.UtmPoint, true).Intersects(boundary)}, "
    + $"inside the field: {notchRun.IsIncludedIn(field)}");

// The boundary moved 5 m inwards (a negative offset insets a counter-clockwise outline).
Polygon inset = boundary.GetOffsetPolygon(-5).CreatePolygon();
Console.WriteLine($"Inset by 5 m: {inset.Count} corners, area {inset.AreaXY:F1} m2, inside the field: {inset.IsIncludedIn(field)}");

var stat = route.GetNumericAttributeInfo("Speed").StatInfo;
Console.WriteLine($"Speed over {stat.Count} route points: min {stat.MinValue}, max {stat.MaxValue}, mean {stat.Average:F3}, stdev {stat.Stdev:F3} km/h");

// The field module with the route as its child, written to a TSV file and read back.
var fieldModule = new GeoInfoModule(field) { Name = "North field", Caption = "L-shaped" };
var routeModule = new GeoInfoModule(route) { Name = "Route 1", Parent = fieldModule };
string path = Path.Combine(Path.GetTempPath(), "geoinfo-example.tsv");
var handler = new TsvGeoInfoModuleFileHandler();
handler.Export(path, fieldModule, true);
List<GeoInfoModule> read;
using (var stream = File.OpenRead(path))
{
    read = handler.Import(stream);
}
Console.WriteLine($"Wrote {path} ({new FileInfo(path).Length} bytes) and read back {read.Count} modules:");
foreach (var (written, back) in new[] { fieldModule, routeModule }.Zip(read))
{
    Console.WriteLine($"  {back.Name}: {back.Shape.GetType().Name}, {back.Shape.Count} points, "
        + $"same text as written: {written.ToString() == back.ToString()}");
}
