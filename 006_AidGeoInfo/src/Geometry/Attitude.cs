namespace Aid.Geometry
{
    /// <summary>
    /// Rotation angles in degrees: X about the body X axis (pitch), Y about the body Y axis (roll), Z about the Z axis
    /// (heading, counter-clockwise). Also used component-wise for angular rates in degrees per second.
    /// </summary>
    public readonly struct Attitude
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Attitude(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Attitude Zero => new Attitude(0, 0, 0);

        /// <summary>Rz(Z) * Ry(Y) * Rx(X): rotates body-frame vectors into the world frame.</summary>
        public Matrix3 MatrixZyx
        {
            get
            {
                double x = X * Math.PI / 180, y = Y * Math.PI / 180, z = Z * Math.PI / 180;
                double cx = Math.Cos(x), sx = Math.Sin(x), cy = Math.Cos(y), sy = Math.Sin(y), cz = Math.Cos(z), sz = Math.Sin(z);
                return new Matrix3(
                    cz * cy, cz * sy * sx - sz * cx, cz * sy * cx + sz * sx,
                    sz * cy, sz * sy * sx + cz * cx, sz * sy * cx - cz * sx,
                    -sy, cy * sx, cy * cx);
            }
        }

        public static Attitude operator +(Attitude a, Attitude b) => new Attitude(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Attitude operator -(Attitude a, Attitude b) => new Attitude(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Attitude operator *(Attitude a, double k) => new Attitude(a.X * k, a.Y * k, a.Z * k);
        public static Attitude operator *(double k, Attitude a) => a * k;

        /// <summary>"X,Y,Z", culture-invariant; read back by <see cref="FromString"/>.</summary>
        public override string ToString() => Vector3.FormatTriple(X, Y, Z);

        /// <summary>Reads the text of <see cref="ToString"/>; an empty text gives Zero.</summary>
        public static Attitude FromString(string s)
        {
            var v = Vector3.ParseTriple(s);
            return new Attitude(v[0], v[1], v[2]);
        }
    }
}
