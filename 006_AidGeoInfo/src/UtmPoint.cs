using System.Globalization;
using Aid.Geometry;
using Newtonsoft.Json;

namespace Aid.GeoInfo
{
    /// <summary>
    /// A UTM position on WGS84: X easting and Y northing in metres, Z height in metres, and its zone.
    /// Differences between points of different zones are taken in the left point's zone.
    /// </summary>
    public readonly struct UtmPoint : IEquatable<UtmPoint>
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public UtmZone Zone { get; }

        [JsonConstructor]
        public UtmPoint(double x, double y, double z, UtmZone zone)
        {
            X = x;
            Y = y;
            Z = z;
            Zone = zone;
        }

        /// <summary>No position (no zone).</summary>
        public static UtmPoint Zero => new UtmPoint(0, 0, 0, default);

        /// <summary>The latitude/longitude of this point; Zero gives LatLonPoint.Zero.</summary>
        public LatLonPoint ToLatLonPoint()
        {
            if (!Zone.IsValid) return LatLonPoint.Zero;
            var (lat, lon) = TransverseMercator.Inverse(X, Y, Zone);
            return new LatLonPoint(lat, lon, Z);
        }

        /// <summary>The same place projected into another zone.</summary>
        public UtmPoint ChangeZone(UtmZone zone) =>
            zone == Zone || !zone.IsValid || !Zone.IsValid ? this : ToLatLonPoint().ToUtmPoint(zone);

        public static Vector3 operator -(UtmPoint a, UtmPoint b)
        {
            b = b.ChangeZone(a.Zone);
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static UtmPoint operator +(UtmPoint a, Vector3 v) => new UtmPoint(a.X + v.X, a.Y + v.Y, a.Z + v.Z, a.Zone);
        public static UtmPoint operator -(UtmPoint a, Vector3 v) => new UtmPoint(a.X - v.X, a.Y - v.Y, a.Z - v.Z, a.Zone);

        public bool Equals(UtmPoint other) => X == other.X && Y == other.Y && Z == other.Z && Zone == other.Zone;
        public override bool Equals(object? obj) => obj is UtmPoint p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, Zone);
        public static bool operator ==(UtmPoint a, UtmPoint b) => a.Equals(b);
        public static bool operator !=(UtmPoint a, UtmPoint b) => !a.Equals(b);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:F3},{1:F3},{2:F3},{3}", X, Y, Z, Zone);
    }
}
