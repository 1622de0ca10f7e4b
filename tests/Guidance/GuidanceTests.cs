using Aid.AgriBusCore;
using Aid.AgriBusNavi;
using Aid.AgriBusNavi.Guidance;
using Aid.AgriBusNavi.Sync;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Navigation;

namespace Aid.Tests.Guidance;

public class GuidanceTests
{
    private static readonly UtmPoint Origin = new LatLonPoint(42.9, 143.2, 80).ToUtmPoint();

    private static UtmPoint At(double east, double north, double up = 0) => Origin + new Vector3(east, north, up);

    private static Vector3 Along(double heading, double x, double y) => Matrix3.RotateAroundAxisZ(heading * Math.PI / 180) * new Vector3(x, y, 0);

    /// <summary>A machine standing or driving at a pose the test sets; no forecast.</summary>
    private sealed class Pose : IPositionAndAttitudeHandler
    {
        public UtmPoint Position { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; } = 2;
        public GnssProperties CalculatedGnssProperties { get; } = new();
        public GnssProperties GnssPropertiesSource { get; } = new();
        public Vector3 GnssAntennaPosFromRefPoint { get; set; } = Vector3.Zero;
        public Attitude GnssAntennaAttitudeOffset { get; set; } = Attitude.Zero;
        public MobileStatus.DirectionEnum Direction => MobileStatus.DirectionEnum.Forward;
        public bool UseGeoMagHeading { get; set; }
        public float MagOffset { get; set; }
        public ImuSourceEnum ImuSource { get; set; }
        public double SingleAntennaHeadingLowPassFilterRatio { get; set; }
        public double ImuAccelLowPassFilterRatio { get; set; }
        public double ImuGyroLowPassFilterRatio { get; set; }
        public double ImuAccelCompressionFilterRatio { get; set; }

        public void Update(ulong elapsedTime) { }

        public void UpdateMobileStatus(MobileStatus status, Vector3 refPositionOffset)
        {
            status.Position = Position + CalcPositionOffset(refPositionOffset);
            status.Heading = (float)Heading;
            status.Angle = new Attitude(0, 0, Heading);
            status.Velocity = Along(Heading, 0, Speed);
            status.IsActive = true;
            status.GnssStatus = GnssProperties.GnssStatusEnum.RtkFixed;
            status.Direction = Direction;
        }

        public Vector3 CalcPositionOffset(Vector3 offsetBase) => Matrix3.RotateAroundAxisZ(Heading * Math.PI / 180) * offsetBase;

        public void EstimatePositionAndAttitude(double forecastTime, out float heading, out float roll, out float pitch,
            out Matrix3 estimatedAttitudeMatrix, out Vector3 estimatedPositionOffset)
        {
            (heading, roll, pitch) = ((float)Heading, 0, 0);
            estimatedAttitudeMatrix = Matrix3.RotateAroundAxisZ(Heading * Math.PI / 180);
            estimatedPositionOffset = Vector3.Zero;
        }
    }

    /// <summary>The host: takes the lines guidance creates.</summary>
    private sealed class Host : IAgriBusNaviService
    {
        public AutoDriveModule Module { get; set; }
        public void OnRefLineCreated(RefLineItem refLine, GeoInfoModule field = null, bool abAuto = false) => Module.RefLine = refLine;
        public void OnRefLineUpdated(RefLineItem refLine) { }
        public void OnRefLineClearing(RefLineItem refLine) { }
        public string GetConnectUsername() => "user";
        public string GetSessionId() => "session";
        public string GenerateDocumentId() => Guid.NewGuid().ToString("N");
    }

    private static AutoDriveModule NewModule(AutoDriveModuleVersionEnum version = AutoDriveModuleVersionEnum.s20221110)
    {
        var host = new Host();
        host.Module = version switch
        {
            AutoDriveModuleVersionEnum.s20221110 => new AutoDriveModule(host),
            AutoDriveModuleVersionEnum.b20221111 => new AutoDriveModule20221111b(host),
            _ => new AutoDriveModule20240926(host),
        };
        host.Module.GuidanceInterval = 10;
        return host.Module;
    }

    // A north-going AB line through Origin; guide lines repeat every 10 m. East (right) is positive; a pass the other
    // way round (quadrant 2) flips the side; crossing the line (quadrant 1) gives no valid offset.
    [Theory]
    [InlineData(2.5, 0, 0, 2.5, true)]
    [InlineData(-2.5, 0, 0, -2.5, true)]
    [InlineData(13.0, 5, 0, 3.0, true)]
    [InlineData(2.5, 180, 2, -2.5, true)]
    [InlineData(2.5, 90, 1, 0.0, false)]
    public void StraightLineCrossTrackErrorAndSide(double east, double heading, int quadrant, double expected, bool valid)
    {
        var module = NewModule();
        module.CreateRefLineFromDirection(0, Origin);
        Assert.True(module.RefLine.RefLineExists);

        module.DoTaskForStraightRefLine(heading, At(east, 40), Vector3.Zero, out int q, out _, out bool isValid,
            out double crossTrackError, out Vector3 crossTrackErrorV, out _, out double refLineHeading);

        Assert.Equal(quadrant, q);
        Assert.Equal(valid, isValid);
        Assert.Equal(expected, crossTrackError, 6);
        Assert.Equal(0, refLineHeading, 6);
        if (valid) Assert.Equal(Math.Abs(expected), crossTrackErrorV.L, 6);
    }

    // A 20° left-hand arc of radius 230 m driven and recorded as a track, taken as a curved line in auto mode. Its
    // middle bulges 3.5 m from the chord, so a straight line would be off by that much; the curve gives the side
    // offset from the arc itself.
    [Fact]
    public void CurvedLineFromRecordedTrack()
    {
        const double R = 230, Sweep = 20;
        var module = NewModule();
        module.RefLineType = RefLineItem.RefLineTypeEnum.Curved;
        var pose = new Pose();
        UtmPoint OnArc(double deg, double right) =>
            At(-R + (R + right) * Math.Cos(deg * Math.PI / 180), (R + right) * Math.Sin(deg * Math.PI / 180));
        for (double s = 0; s <= R * Sweep * Math.PI / 180; s += 0.5)
        {
            pose.Heading = s / R * 180 / Math.PI;
            pose.Position = OnArc(pose.Heading, 0);
            module.DoTasks(100, pose);
        }

        module.CreateRefLineInAutoMode();

        var line = module.RefLine;
        Assert.Equal(RefLineItem.RefLineTypeEnum.Curved, line.RefLineType);
        Assert.Equal(module.TrackModule.Shape.Count, line.Module.Shape.Count);
        Assert.Equal(Sweep / 2, line.RefDirection, 0);
        Assert.InRange(line.Length, 2 * R * Math.Sin(Sweep * Math.PI / 180 / 2) - 1, 2 * R * Math.Sin(Sweep * Math.PI / 180 / 2));
        foreach (var right in new[] { 1.5, -1.5 })
        {
            module.DoTaskForCurvedRefLine(Sweep / 2, OnArc(Sweep / 2, right), Vector3.Zero, out int quadrant, out _, out bool valid,
                out double crossTrackError, out _, out _, out double refLineHeading);
            Assert.True(valid);
            Assert.Equal(0, quadrant);
            Assert.Equal(right, crossTrackError, 1);
            Assert.Equal(Sweep / 2, refLineHeading, 0);
        }
    }

    // 1 m right of a north AB line the wheel turns left (positive), 1 m left it turns right (negative), and on a line it stays straight, in all three versions.
    [Theory]
    [InlineData(AutoDriveModuleVersionEnum.s20221110)]
    [InlineData(AutoDriveModuleVersionEnum.b20221111)]
    [InlineData(AutoDriveModuleVersionEnum.Ver20240926)]
    public void SteeringAngleTurnsTowardTheLine(AutoDriveModuleVersionEnum version)
    {
        foreach (var side in new[] { 1, -1 })
        {
            var module = NewModule(version);
            module.CreateRefLineFromDirection(0, Origin);
            module.DoTasks(100, new Pose { Position = At(side, 20) });

            Assert.True(module.IsValidOffset);
            Assert.Equal(side, module.CrossTrackError, 6);
            Assert.Equal(side, Math.Sign(module.SteeringAngle.TargetValue.Value));
            Assert.Equal(side, Math.Sign(module.GetSteeringAngleTargetValue(false, false).Value));
        }

        // Driving on a line that heads 0.0137°: the cosine of the zero angle rounds just above 1, and the wheel stays straight.
        const float heading = 0.0137f;
        var onLine = NewModule(version);
        onLine.CreateRefLineFromDirection(heading, Origin);
        onLine.DoTasks(100, new Pose { Position = Origin + Along(heading, 0, 20), Heading = heading });
        Assert.Equal(0, onLine.SteeringAngle.TargetValue.Value, 3);
    }

    // A route climbing 20 m over 100 m north, then reversing south-east: 1 m east of it the cross-track error is +1 m on
    // the first cycle (its side comes from this cycle's offset, and the climb does not count because the route is
    // flattened). 3 m east of its top the target stays on the forward pass (+3 m), not on the nearer reversing leg.
    [Fact]
    public void PathTrackingCrossTrackErrorOnAClimbingRoute()
    {
        var module = NewModule();
        var route = new Polyline(AutoDrivePathNumericAttributeInfo());
        foreach (var (east, north, up, direction) in new[] { (0, 0, 0, 1), (0, 25, 5, 1), (0, 50, 10, 1), (0, 75, 15, 1), (0, 100, 20, -1), (20, 80, 20, -1) })
        {
            var point = route.AddNew(At(east, north, up));
            route.SetNumericAttributeValue(point, AutoDriveModule.DirectionInfoName, direction);
            route.SetNumericAttributeValue(point, AutoDriveModule.TargetPointLockInfoName, 0);
        }
        module.RefLine = new RefLineItem(new GeoInfoModule(route), "user", "session", "", 10, false)
        {
            RefLineType = RefLineItem.RefLineTypeEnum.Path, RefLineStartIndex = 0, RefLineEndIndex = route.Count - 1,
        };

        module.DoTasks(100, new Pose { Position = At(1, 10, 2) });

        Assert.Equal(1.0, module.CrossTrackError, 6);
        Assert.True(module.SteeringAngle.TargetValue > 0);

        module.DoTasks(100, new Pose { Position = At(3, 98, 20) });
        Assert.Equal(3.0, module.CrossTrackError, 6);

        static Dictionary<string, NumericAttributeInfo> AutoDrivePathNumericAttributeInfo() =>
            Aid.TelvoViaNavi.Guidance.AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings;
    }

    // A 60 m x 100 m field with passes running north, work width 6 m: the route stays inside, is a path of points
    // with driving attributes, and its north-south working passes are at most one width apart from margin to margin.
    [Fact]
    public void RouteInAFieldStaysInsideAndCoversItPassByPass()
    {
        var boundary = new Polygon();
        foreach (var (e, n) in new[] { (0.0, 0.0), (60.0, 0.0), (60.0, 100.0), (0.0, 100.0) }) boundary.AddNew(At(e, n));
        var field = new FieldItem(new GeoInfoModule(boundary) { Name = "F" }, "user", "session", BehaviorOnSyncEnum.Add, BehaviorOnSyncEnum.Add, false);
        var creator = new PathCreatorConcrete { MaxWorkWidth = 6, MinWorkWidth = 6 };

        var route = creator.CreatePath(field);

        var path = Assert.IsType<Polyline>(route.Module.Shape);
        Assert.Equal(RefLineItem.RefLineTypeEnum.Path, route.RefLineType);
        Assert.True(route.RefLineExists);
        Assert.Equal(path.Count - 1, route.RefLineEndIndex);
        Assert.Equal(field.ModuleKey, route.FieldItemKey);
        Assert.True(path.IsIncludedIn(boundary));

        int Attr(GeoPoint p, string name) => path.TryGetNumericAttributeValueAsInt32(p, name, out int v) ? v : -99;
        var passes = new SortedSet<double>();
        for (int i = 0; i + 1 < path.Count; i++)
        {
            var (a, b) = (path[i], path[i + 1]);
            var run = b.UtmPoint - a.UtmPoint;
            if (Attr(a, AutoDriveModule.ImplementSwitchInfoName) == 1 && Attr(a, AutoDriveModule.DirectionInfoName) == 1
                && Math.Abs(run.X) < 0.01 && Math.Abs(run.Y) > 20)
            {
                passes.Add(Math.Round((a.UtmPoint - Origin).X, 2));
            }
        }
        Assert.True(passes.Count >= 60 / 6);
        Assert.True(passes.Min <= creator.Margin + 3 && passes.Max >= 60 - creator.Margin - 3);
        Assert.All(passes.Zip(passes.Skip(1)), pair => Assert.InRange(pair.Second - pair.First, 0.1, 6.001));
    }

    // Driving round a 60 m x 100 m field and marking its corners records the boundary polygon.
    [Fact]
    public void FieldMakerRecordsABoundary()
    {
        var maker = new FieldMakerModule();
        var pose = new Pose { Heading = -90 };
        foreach (var (e, n, heading) in new[] { (0.0, 0.0, -90.0), (60.0, 0.0, 0.0), (60.0, 100.0, 90.0), (0.0, 100.0, 180.0), (30.0, 50.0, 0.0) })
        {
            (pose.Position, pose.Heading) = (At(e, n), heading);
            maker.DoTasks(100, pose);
            if (maker.FieldModule == null) maker.AddField();
            else maker.AddFieldPoint();
        }
        maker.RemoveFieldPoint();

        var boundary = Assert.IsType<Polygon>(maker.FieldModule.Boundary);
        Assert.Equal(4, boundary.Count);
        Assert.Equal(6000, boundary.AreaXY, 6);
        Assert.Equal(-90, boundary.RefDirection, 6);
        Assert.Equal(At(0, 0), boundary.RefPoint.UtmPoint);
    }

    // The simulated tractor drives at the commanded speed and turns left for a positive steering angle.
    [Fact]
    public void SimulatedTractorFollowsItsCommands()
    {
        var tractor = new TractorModule { IsInSimulationMode = true };
        tractor.SteeringAngle.IsTargetValueValid = tractor.Direction.IsTargetValueValid = tractor.VehicleSpeed.IsTargetValueValid = true;
        (tractor.SteeringAngle.TargetValue, tractor.Direction.TargetValue, tractor.VehicleSpeed.TargetValue) = (10.0, 1, 2.0);
        tractor.CurrentTrackPoint.UtmPoint = Origin;
        var pose = new Pose();

        for (int i = 0; i < 10; i++) tractor.DoTasks(100, pose);

        Assert.Equal(2.0, tractor.MobileStatus.Velocity.L, 6);
        Assert.InRange((tractor.MobileStatus.Position - Origin).L, 1.95, 2.0);
        double expectedTurn = 2.0 * Math.Sin(10 * Math.PI / 180) / tractor.WheelBase * 180 / Math.PI;
        Assert.InRange(tractor.MobileStatus.Heading, 0.9 * expectedTurn, 1.1 * expectedTurn);
        Assert.Equal(tractor.MobileStatus.Position, pose.GnssPropertiesSource.UtmPoint);
        Assert.Equal(GnssProperties.GnssStatusEnum.Simulation, pose.GnssPropertiesSource.GnssStatus);
    }
}
