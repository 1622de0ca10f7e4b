using System.Globalization;

namespace Aid.GeoInfo
{
    /// <summary>
    /// A WGS84 position: latitude and longitude in degrees (south and west negative), Z in metres.
    /// </summary>
    public readonly struct LatLonPoint : IEquatable<LatLonPoint>
    {
        public double Lat { get; }
        public double Lon { get; }
        public double Z { get; }

        public LatLonPoint(double lat, double lon, double z)
        {
            Lat = lat;
            Lon = lon;
            Z = z;
        }

        /// <summary>No position.</summary>
        public static LatLonPoint Zero => new LatLonPoint(0, 0, 0);

        /// <summary>The UTM point in the zone this point lies in; Zero stays Zero.</summary>
        public UtmPoint ToUtmPoint() => this == Zero ? UtmPoint.Zero : ToUtmPoint(UtmZone.FromLatLon(Lat, Lon));

        /// <summary>The UTM point projected into the given zone.</summary>
        public UtmPoint ToUtmPoint(UtmZone zone)
        {
            var (e, n) = TransverseMercator.Forward(Lat, Lon, zone);
            return new UtmPoint(e, n, Z, zone);
        }

        public bool Equals(LatLonPoint other) => Lat == other.Lat && Lon == other.Lon && Z == other.Z;
        public override bool Equals(object? obj) => obj is LatLonPoint p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Lat, Lon, Z);
        public static bool operator ==(LatLonPoint a, LatLonPoint b) => a.Equals(b);
        public static bool operator !=(LatLonPoint a, LatLonPoint b) => !a.Equals(b);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:F9},{1:F9},{2:F3}", Lat, Lon, Z);
    }
}
