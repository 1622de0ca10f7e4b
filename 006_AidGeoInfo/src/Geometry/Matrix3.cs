/*
 * Immutable 3x3 matrix arithmetic used with Vector3 and Attitude: matrix-vector and matrix-matrix
 * products, sums, scaling, determinant and inverse. Every operator returns a new matrix and never
 * changes its operands. Attitude.MatrixZyx builds a rotation as one of these, and multiplying it
 * by a Vector3 rotates that vector.
 */
namespace Aid.Geometry
{
    /// <summary>
    /// A 3x3 matrix, row-major: Mij is row i, column j. Multiplying a vector treats it as a column vector.
    /// </summary>
    public readonly struct Matrix3
    {
        public double M11 { get; }
        public double M12 { get; }
        public double M13 { get; }
        public double M21 { get; }
        public double M22 { get; }
        public double M23 { get; }
        public double M31 { get; }
        public double M32 { get; }
        public double M33 { get; }

        public Matrix3(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }

        public static Matrix3 Identity => new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1);

        /// <summary>Rotation about Z by <paramref name="rad"/> radians, counter-clockwise seen from +Z.</summary>
        public static Matrix3 RotateAroundAxisZ(double rad)
        {
            double c = Math.Cos(rad), s = Math.Sin(rad);
            // Example: rad = π/2 gives c = 0 and s = 1, so (1,0,0) maps to (0,1,0), turning east
            // into north.
            return new Matrix3(c, -s, 0, s, c, 0, 0, 0, 1);
        }

        /// <summary>
        /// Cofactor expansion along the first row; Identity gives 1, and any rotation gives c² + s²
        /// = 1.
        /// </summary>
        public double Determinant =>
            M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31);

        public Matrix3 Inverse
        {
            get
            {
                double d = Determinant;
                // Adjugate (the transposed cofactors) divided by the determinant. A singular
                // matrix has d = 0, so its entries come out infinite or NaN and no exception is
                // thrown. For a rotation, the result is the rotation by the opposite angle.
                return new Matrix3(
                    (M22 * M33 - M23 * M32) / d, (M13 * M32 - M12 * M33) / d, (M12 * M23 - M13 * M22) / d,
                    (M23 * M31 - M21 * M33) / d, (M11 * M33 - M13 * M31) / d, (M13 * M21 - M11 * M23) / d,
                    (M21 * M32 - M22 * M31) / d, (M12 * M31 - M11 * M32) / d, (M11 * M22 - M12 * M21) / d);
            }
        }

        public static Vector3 operator *(Matrix3 m, Vector3 v) => new Vector3(
            m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
            m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
            m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);

        /// <summary>
        /// Row-times-column product: (a * b) * v equals a * (b * v), so b is applied first and the
        /// order of the factors matters.
        /// </summary>
        public static Matrix3 operator *(Matrix3 a, Matrix3 b) => new Matrix3(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32, a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32, a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32, a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33);

        public static Matrix3 operator *(Matrix3 m, double k) => new Matrix3(
            m.M11 * k, m.M12 * k, m.M13 * k, m.M21 * k, m.M22 * k, m.M23 * k, m.M31 * k, m.M32 * k, m.M33 * k);

        public static Matrix3 operator *(double k, Matrix3 m) => m * k;

        public static Matrix3 operator +(Matrix3 a, Matrix3 b) => new Matrix3(
            a.M11 + b.M11, a.M12 + b.M12, a.M13 + b.M13, a.M21 + b.M21, a.M22 + b.M22, a.M23 + b.M23, a.M31 + b.M31, a.M32 + b.M32, a.M33 + b.M33);

        /// <summary>
        /// Written as a plus b scaled by -1, which gives element-wise subtraction.
        /// </summary>
        public static Matrix3 operator -(Matrix3 a, Matrix3 b) => a + b * -1;
    }
}
