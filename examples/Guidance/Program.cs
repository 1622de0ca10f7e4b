// Guidance on a simulated tractor: a rectangular field made from points, a route made in it by PathCreatorConcrete,
// and a TractorModule in simulation mode steered by AutoDriveModule first along an AB line, then along the route.
// The implement module follows the tractor and adds up the area it works while the route switches it on.
using System.Globalization;
using Aid.AgriBusCore;
using Aid.AgriBusNavi;
using Aid.AgriBusNavi.Guidance;
using Aid.AgriBusNavi.Sync;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Navigation;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
const int Cycle = 100;   // ms

// Field corner near Obihiro; the field is 60 m east by 100 m north, its passes run north (RefDirection 0).
UtmPoint corner = new LatLonPoint(42.9, 143.2, 80).ToUtmPoint();
UtmPoint At(double east, double north) => corner + new Vector3(east, north, 0);
var boundary = new Polygon();
foreach (var (e, n) in new[] { (0.0, 0.0), (60.0, 0.0), (60.0, 100.0), (0.0, 100.0) })
{
    boundary.AddNew(At(e, n));
}
var field = new FieldItem(new GeoInfoModule(boundary) { Name = "East field" }, "demo", "session-1", BehaviorOnSyncEnum.Add, BehaviorOnSyncEnum.Add, false);
Console.WriteLine($"Field '{field.Name}': {boundary.Count} corners, {boundary.AreaXY:F0} m2");

var tractor = new TractorModule { IsInSimulationMode = true };
// Guidance commands the tractor through its target values.
tractor.SteeringAngle.IsTargetValueValid = tractor.Direction.IsTargetValueValid = tractor.VehicleSpeed.IsTargetValueValid = true;
var handler = new SimulatedTractor(tractor);
var service = new NaviService();
// The steering version is picked as the app's auto-steer settings pick it (first argument; default the newest).
var version = args.Length > 0 ? Enum.Parse<AutoDriveModuleVersionEnum>(args[0]) : AutoDriveModuleVersionEnum.Ver20240926;
AutoDriveModule autoDrive = version switch
{
    AutoDriveModuleVersionEnum.s20221110 => new AutoDriveModule(service),
    AutoDriveModuleVersionEnum.b20221111 => new AutoDriveModule20221111b(service),
    _ => new AutoDriveModule20240926(service),
};
autoDrive.WheelBase = tractor.WheelBase;
autoDrive.GuidanceInterval = 6;
autoDrive.SightPointOffset = 4;
autoDrive.MaxSteeringAngleOnWorking = 45;
autoDrive.AutoSteerControlCommand = Aid.Messages.AgriBus.AutoDriveControlCommandEnum.On;
Console.WriteLine($"Steering: {autoDrive.GetType().Name}");
service.Module = autoDrive;
var implement = new ImplementModule { ParentMobileModule = tractor, WorkWidth = 6 };

void Place(UtmPoint position, double heading)
{
    tractor.CurrentTrackPoint.UtmPoint = position;
    tractor.MobileStatus.Angle = new Attitude(0, 0, heading);
    autoDrive.ResetGainedOffsetIntegral();
    autoDrive.LastSteeringAngle = null;
}

// One control cycle: the tractor moves with the last command, guidance works out the next one.
void Step(double speed)
{
    tractor.DoTasks(Cycle, handler);
    autoDrive.DoTasks(Cycle, handler);
    implement.IsWorking = autoDrive.ImplementSwitch.TargetValue == 1;
    implement.DoTasks(Cycle, handler);
    tractor.SteeringAngle.TargetValue = autoDrive.GetSteeringAngleTargetValue(true, true) ?? 0;
    tractor.Direction.TargetValue = autoDrive.GearPosition.TargetValue ?? 0;
    tractor.VehicleSpeed.TargetValue = speed;
}

void Print(int cycle, string third) => Console.WriteLine(string.Format("{0,6:0.0} s  {1,9:0.00} m  {2,9}  {3,8:0.0}°  {4,8:0} m2",
    cycle * Cycle / 1000.0, autoDrive.CrossTrackErrorActual, third, tractor.SteeringAngle.MeasuredValue, implement.WorkedArea));

// 1. AB line heading north along the field's west part; the tractor starts 2.5 m right of it, 15° off to the right.
var lineStart = At(-10, 0);
autoDrive.CreateRefLineFromDirection(0, lineStart);
Place(At(-7.5, 0), -15);
Console.WriteLine("\nAB line, 2 m/s  cross-track  heading off  steering    worked");
for (int cycle = 1; cycle <= 250; cycle++)
{
    Step(2.0);
    if (cycle % (cycle <= 80 ? 10 : 50) == 0) Print(cycle, autoDrive.HeadingOffset.ToString("0.0°"));
}

// 2. The route: passes up and down the field joined by turns, then headland circuits.
var creator = new PathCreatorConcrete { MaxWorkWidth = 6, MinWorkWidth = 6, WheelBase = tractor.WheelBase };
RefLineItem route = creator.CreatePath(field);
var path = route.Module.Shape;
Console.WriteLine($"\nRoute '{route.Name}': {path.Count} points, work width {creator.WorkWidth:F2} m, all inside the field: {path.IsIncludedIn(boundary)}");
autoDrive.RefLine = route;
implement.WorkedArea = 0;
Place(path[0].UtmPoint, path.RefDirection);
Console.WriteLine("Route, 1.5 m/s  cross-track  point, gear  steering    worked");
int done = 0;
for (int cycle = 1; cycle <= 12000 && done == 0; cycle++)
{
    Step(1.5);
    if (cycle % 600 == 0) Print(cycle, $"{autoDrive.TargetSearchStartIndex,3}, {autoDrive.GearPosition.TargetValue,2}");
    if (autoDrive.GearPosition.TargetValue == 0 && autoDrive.TargetSearchStartIndex >= path.Count - 2) done = cycle;
}
Console.WriteLine($"Route {(done > 0 ? $"finished after {done * Cycle / 1000.0:0} s" : "not finished")}, tractor drove {implement.Distance:F0} m; "
    + $"worked area recorded by the implement {implement.WorkedArea:F0} m2 (field {boundary.AreaXY:F0} m2; the route works its turns too, so they overlap)");

/// <summary>The host's side of guidance: it takes the reference lines guidance makes and names the user and session.</summary>
class NaviService : IAgriBusNaviService
{
    public AutoDriveModule Module { get; set; }

    public void OnRefLineCreated(RefLineItem refLine, GeoInfoModule field = null, bool abAuto = false)
    {
        Module.RefLine = refLine;
        Console.WriteLine($"Reference line {refLine.RefLineType}: from {refLine.RefLineStart} heading {refLine.RefDirection:0.0}°");
    }

    public void OnRefLineUpdated(RefLineItem refLine) { }
    public void OnRefLineClearing(RefLineItem refLine) { }
    public string GetConnectUsername() => "demo";
    public string GetSessionId() => "session-1";
    public string GenerateDocumentId() => Guid.NewGuid().ToString("N");
}

/// <summary>
/// Position and attitude from the simulated tractor: TractorModule writes its antenna fix into GnssPropertiesSource;
/// the prediction turns the tractor on with its bicycle model (yaw rate = speed × sin(steering) / wheelbase).
/// </summary>
class SimulatedTractor(TractorModule tractor) : IPositionAndAttitudeHandler
{
    public GnssProperties GnssPropertiesSource { get; } = new();
    public GnssProperties CalculatedGnssProperties => GnssPropertiesSource;
    public Vector3 GnssAntennaPosFromRefPoint { get; set; } = new Vector3(0, 1.2, 2.8);
    public Attitude GnssAntennaAttitudeOffset { get; set; } = Attitude.Zero;
    public MobileStatus.DirectionEnum Direction => (MobileStatus.DirectionEnum)Math.Sign(tractor.Direction.MeasuredValue);
    public bool UseGeoMagHeading { get; set; }
    public float MagOffset { get; set; }
    public ImuSourceEnum ImuSource { get; set; }
    public double SingleAntennaHeadingLowPassFilterRatio { get; set; }
    public double ImuAccelLowPassFilterRatio { get; set; }
    public double ImuGyroLowPassFilterRatio { get; set; }
    public double ImuAccelCompressionFilterRatio { get; set; }

    public void Update(ulong elapsedTime) { }

    public void UpdateMobileStatus(MobileStatus mobileStatus, Vector3 refPositionOffset)
    {
        mobileStatus.OverwriteWith(tractor.MobileStatus);
        mobileStatus.Position = GnssPropertiesSource.UtmPoint + CalcPositionOffset(refPositionOffset - GnssAntennaPosFromRefPoint);
        mobileStatus.Direction = Direction;
    }

    public Vector3 CalcPositionOffset(Vector3 offsetBase) => tractor.MobileStatus.Angle.MatrixZyx * offsetBase;

    public void EstimatePositionAndAttitude(double forecastTime, out float heading, out float roll, out float pitch,
        out Matrix3 estimatedAttitudeMatrix, out Vector3 estimatedPositionOffset)
    {
        var status = tractor.MobileStatus;
        double speed = tractor.VehicleSpeed.MeasuredValue * tractor.Direction.MeasuredValue;
        double yawRate = speed * Math.Sin(tractor.SteeringAngle.MeasuredValue * Math.PI / 180) / tractor.WheelBase;
        heading = (float)(status.Heading + yawRate * forecastTime * 180 / Math.PI);
        roll = (float)status.Angle.Y;
        pitch = (float)status.Angle.X;
        estimatedAttitudeMatrix = new Attitude(pitch, roll, heading).MatrixZyx;
        estimatedPositionOffset = (status.Velocity + estimatedAttitudeMatrix * new Vector3(0, speed, 0)) * (forecastTime / 2);
    }
}
