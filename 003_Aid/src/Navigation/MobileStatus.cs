using Aid.Geometry;
using Aid.GeoInfo;

namespace Aid.Navigation
{
    /// <summary>
    /// Position and motion of a vehicle's reference point: UTM position, world velocity (m/s), attitude and heading in
    /// degrees (counter-clockwise from north), direction of travel.
    /// </summary>
    public class MobileStatus
    {
        public enum DirectionEnum { Backward = -1, Neutral = 0, Forward = 1 }

        public UtmPoint Position { get; set; } = UtmPoint.Zero;
        public Vector3 Velocity { get; set; } = Vector3.Zero;
        public Attitude Angle { get; set; } = Attitude.Zero;
        public float Heading { get; set; }
        public bool IsActive { get; set; }
        public GnssProperties.GnssStatusEnum GnssStatus { get; set; } = GnssProperties.GnssStatusEnum.NoConnection;
        public DirectionEnum Direction { get; set; }

        public void OverwriteWith(MobileStatus other)
        {
            Position = other.Position;
            Velocity = other.Velocity;
            Angle = other.Angle;
            Heading = other.Heading;
            IsActive = other.IsActive;
            GnssStatus = other.GnssStatus;
            Direction = other.Direction;
        }
    }
}
