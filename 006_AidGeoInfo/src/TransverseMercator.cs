namespace Aid.GeoInfo
{
    /// <summary>
    /// UTM projection of the WGS84 ellipsoid (Krüger series to third order in n; sub-millimetre within a zone).
    /// </summary>
    internal static class TransverseMercator
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double K0 = 0.9996;
        private const double FalseEasting = 500000;
        private const double FalseNorthingSouth = 10000000;

        private static readonly double N = F / (2 - F);
        private static readonly double Rect = A / (1 + N) * (1 + N * N / 4 + N * N * N * N / 64);
        private static readonly double[] Alpha = { N / 2 - 2 * N * N / 3 + 5 * N * N * N / 16, 13 * N * N / 48 - 3 * N * N * N / 5, 61 * N * N * N / 240 };
        private static readonly double[] Beta = { N / 2 - 2 * N * N / 3 + 37 * N * N * N / 96, N * N / 48 + N * N * N / 15, 17 * N * N * N / 480 };
        private static readonly double[] Delta = { 2 * N - 2 * N * N / 3 - 2 * N * N * N, 7 * N * N / 3 - 8 * N * N * N / 5, 56 * N * N * N / 15 };
        private static readonly double E2 = 2 * Math.Sqrt(N) / (1 + N);

        public static (double easting, double northing) Forward(double latDeg, double lonDeg, UtmZone zone)
        {
            double phi = latDeg * Math.PI / 180;
            double dl = (lonDeg - zone.CentralMeridian) * Math.PI / 180;
            double t = Math.Sinh(Math.Atanh(Math.Sin(phi)) - E2 * Math.Atanh(E2 * Math.Sin(phi)));
            double xi = Math.Atan2(t, Math.Cos(dl));
            double eta = Math.Atanh(Math.Sin(dl) / Math.Sqrt(1 + t * t));
            double e = eta, n = xi;
            for (int j = 1; j <= 3; j++)
            {
                e += Alpha[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
                n += Alpha[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
            }
            return (FalseEasting + K0 * Rect * e, (zone.IsNorth ? 0 : FalseNorthingSouth) + K0 * Rect * n);
        }

        public static (double latDeg, double lonDeg) Inverse(double easting, double northing, UtmZone zone)
        {
            double xi = (northing - (zone.IsNorth ? 0 : FalseNorthingSouth)) / (K0 * Rect);
            double eta = (easting - FalseEasting) / (K0 * Rect);
            double xi1 = xi, eta1 = eta;
            for (int j = 1; j <= 3; j++)
            {
                xi1 -= Beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                eta1 -= Beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }
            double chi = Math.Asin(Math.Sin(xi1) / Math.Cosh(eta1));
            double phi = chi;
            for (int j = 1; j <= 3; j++) phi += Delta[j - 1] * Math.Sin(2 * j * chi);
            double lon = zone.CentralMeridian + Math.Atan2(Math.Sinh(eta1), Math.Cos(xi1)) * 180 / Math.PI;
            return (phi * 180 / Math.PI, lon);
        }
    }

    /// <summary>
    /// Converts headings between true north and UTM grid north. Headings are in degrees counter-clockwise from north.
    /// </summary>
    public static class DirectionCalculator
    {
        /// <summary>
        /// The grid heading of a true heading at <paramref name="point"/>: the heading plus the grid convergence
        /// (the angle from grid north to true north, counter-clockwise). A point with no zone leaves the heading as it is.
        /// </summary>
        public static double AddGridConvergenceDegree(double heading, UtmPoint point)
        {
            if (!point.Zone.IsValid) return heading;
            var ll = point.ToLatLonPoint();
            var north = new LatLonPoint(ll.Lat + 1e-4, ll.Lon, ll.Z).ToUtmPoint(point.Zone) - ll.ToUtmPoint(point.Zone);
            return heading - Math.Atan2(north.X, north.Y) * 180 / Math.PI;
        }
    }
}
