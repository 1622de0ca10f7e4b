/*
 * Three-component vector maths shared by the geometry code: sums, scaling, length and normalising,
 * and dot and cross products, including variants restricted to the XY plane. It also provides the
 * "X,Y,Z" text form that Attitude reuses through FormatTriple and ParseTriple. Unlike Matrix3 it
 * is a mutable struct, but because it is a value type, assigning it copies it.
 */
using System.Globalization;

namespace Aid.Geometry
{
    /// <summary>
    /// A 3-D vector (metres or any other unit). World frame: X east, Y north, Z up; body frame: X right, Y forward, Z up.
    /// </summary>
    public struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 IdentityY => new Vector3(0, 1, 0);

        /// <summary>Euclidean length.</summary>
        public double L => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>The unit vector of the same direction; the zero vector stays zero.</summary>
        public Vector3 Normalize()
        {
            double l = L;
            // The zero test is exact, so a very short but nonzero vector is still divided by its
            // length.
            return l == 0 ? Zero : this / l;
        }

        public static double InnerProduct(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double InnerProductXY(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y;
        /// <summary>
        /// Cross product; for example IdentityY × (1,0,0) = (0,0,-1).
        /// </summary>
        public static Vector3 OuterProduct(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        /// <summary>
        /// Only the Z component of the planar cross product; for example a = (1,0) and b = (0,1)
        /// give Z = 1, which is positive when b lies counter-clockwise of a.
        /// </summary>
        public static Vector3 OuterProductXY(Vector3 a, Vector3 b) => new Vector3(0, 0, a.X * b.Y - a.Y * b.X);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, double k) => new Vector3(a.X * k, a.Y * k, a.Z * k);
        public static Vector3 operator *(double k, Vector3 a) => a * k;
        public static Vector3 operator /(Vector3 a, double k) => new Vector3(a.X / k, a.Y / k, a.Z / k);
        /// <summary>
        /// Components are compared exactly, with no tolerance, so a vector containing NaN is not
        /// equal to itself.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object? obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        /// <summary>"X,Y,Z", culture-invariant; read back by <see cref="FromString"/>.</summary>
        public override string ToString() => FormatTriple(X, Y, Z);

        /// <summary>Reads the text of <see cref="ToString"/>; an empty text gives Zero.</summary>
        public static Vector3 FromString(string s)
        {
            var v = ParseTriple(s);
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>
        /// The "R" format round-trips each double; for example (1.5, -2, 0.1) becomes "1.5,-2,0.1".
        /// </summary>
        internal static string FormatTriple(double x, double y, double z) =>
            string.Join(",", new[] { x, y, z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));

        internal static double[] ParseTriple(string s)
        {
            // Null, empty or blank text yields three zeros.
            if (string.IsNullOrWhiteSpace(s)) return new double[3];
            // Outer parentheses and spaces are trimmed, so "(1, 2, 3)" is read as 1, 2, 3;
            // NumberStyles.Float also allows white space around each number.
            var parts = s.Trim('(', ')', ' ').Split(',');
            // Any count other than three parts throws, including input that has a trailing comma.
            if (parts.Length != 3) throw new FormatException($"Three comma-separated numbers expected: {s}");
            return parts.Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
