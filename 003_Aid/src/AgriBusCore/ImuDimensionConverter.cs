/*
 * Converts vectors and angle triples from the sensor's own axes into another frame by multiplying
 * with one of 24 fixed 3×3 matrices, picked by the mounting face and the device face. Changing
 * either face picks the matrix again at once, so Convert and CalcAttitude always use the pairing
 * set last. CalcAttitude converts first and then reads tilt from the result.
 */
using System;


namespace Aid.AgriBusCore
{
    public class ImuDimensionConverter
    {

        #region Constant, Static, ReadOnly, Property as member

        /// <summary>
        /// The outer index is the mounting face (six rows) and the inner index is the device face
        /// (four entries). In every constructor call the nine values form three groups of three,
        /// and each group holds a single ±1, as does each position across the groups. A multiply
        /// therefore only reorders components and flips their signs, and never changes their size.
        /// Entry [0][0] is the identity.
        /// </summary>
        static private Geometry.Matrix3[][] DimensionConversionMatrices = new Geometry.Matrix3[][]{
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(1, 0, 0,   0, 1, 0,   0, 0, 1),		// 1-1
                new Geometry.Matrix3(0, 1, 0,  -1, 0, 0,   0, 0, 1),		// 1-2
                new Geometry.Matrix3(-1, 0, 0,   0, -1, 0,   0, 0, 1),	// 1-3
                new Geometry.Matrix3(0, -1, 0,   1, 0, 0,   0, 0, 1)		// 1-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(-1, 0, 0,   0, 1, 0,   0, 0, -1),	// 2-1
                new Geometry.Matrix3(0, -1, 0,  -1, 0, 0,   0, 0, -1),	// 2-2
                new Geometry.Matrix3(1, 0, 0,   0, -1, 0,   0, 0, -1),	// 2-3
                new Geometry.Matrix3(0, 1, 0,   1, 0, 0,   0, 0, -1)		// 2-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(-1, 0, 0,   0, 0, 1,   0, 1, 0),		// 3-1
                new Geometry.Matrix3(0, -1, 0,   0, 0, 1,  -1, 0, 0),	// 3-2
                new Geometry.Matrix3(1, 0, 0,   0, 0, 1,   0, -1, 0),		// 3-3
                new Geometry.Matrix3(0, 1, 0,   0, 0, 1,   1, 0, 0)		// 3-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(1, 0, 0,   0, 0, -1,   0, 1, 0),		// 4-1
                new Geometry.Matrix3(0, 1, 0,   0, 0, -1,  -1, 0, 0),	// 4-2
                new Geometry.Matrix3(-1, 0, 0,   0, 0, -1,   0, -1, 0),	// 4-3
                new Geometry.Matrix3(0, -1, 0,   0, 0, -1,   1, 0, 0)		// 4-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(0, 0, 1,   1, 0, 0,   0, 1, 0),		// 5-1
                new Geometry.Matrix3(0, 0, 1,   0, 1, 0,  -1, 0, 0),		// 5-2
                new Geometry.Matrix3(0, 0, 1,  -1, 0, 0,   0, -1, 0),	// 5-3
                new Geometry.Matrix3(0, 0, 1,   0, -1, 0,   1, 0, 0)		// 5-4
            },
            new Geometry.Matrix3[]{
                new Geometry.Matrix3(0, 0, -1,  -1, 0, 0,   0, 1, 0),	// 6-1
                new Geometry.Matrix3(0, 0, -1,   0, -1, 0,  -1, 0, 0),	// 6-2
                new Geometry.Matrix3(0, 0, -1,   1, 0, 0,   0, -1, 0),	// 6-3
                new Geometry.Matrix3(0, 0, -1,   0, 1, 0,   1, 0, 0)		// 6-4
            }
        };
               
        public Aid.AgriBusNavi.ImuMountingFaceEnum MountingFace
        {
            get { return this._MountingFace; }
            set
            {
                // Setting the current value again skips the lookup. A new value replaces
                // DimensionConversionMatrix at once.
                if (value != this._MountingFace)
                {
                    this._MountingFace = value;
                    this.UpdateDimensionConversionMatrix();
                }
            }
        }
        private Aid.AgriBusNavi.ImuMountingFaceEnum _MountingFace;

        public Aid.AgriBusNavi.ImuDeviceFaceEnum DeviceFace
        {
            get { return this._DeviceFace; }
            set
            {
                if (value != this._DeviceFace)
                {
                    this._DeviceFace = value;
                    // The lookup reads both faces together, so this setter also picks up whatever
                    // MountingFace holds now.
                    this.UpdateDimensionConversionMatrix();
                }
            }
        }
        private Aid.AgriBusNavi.ImuDeviceFaceEnum _DeviceFace;

        /// <summary>
        /// Starts as identity and is then overwritten by the constructor. Only
        /// UpdateDimensionConversionMatrix assigns it after that.
        /// </summary>
        public Geometry.Matrix3 DimensionConversionMatrix { get; private set; } = Geometry.Matrix3.Identity;

        #endregion


        #region Constructor, Destructor

        public ImuDimensionConverter()
        {
            // Both faces still hold their enum default, which casts to 0, so this selects entry
            // [0][0], the identity.
            this.UpdateDimensionConversionMatrix();
        }

        #endregion

        /// <summary>
        /// Casts each enum straight to an index, so mounting values must lie in 0–5 and device
        /// values in 0–3. Any other value throws IndexOutOfRangeException.
        /// </summary>
        private void UpdateDimensionConversionMatrix()
        {
            var mountingFaceIndex = (int)this.MountingFace;
            var deviceFaceIndex = (int)this.DeviceFace;

            this.DimensionConversionMatrix = DimensionConversionMatrices[mountingFaceIndex][deviceFaceIndex];
        }

        /// <summary>
        /// This treats accel as a gravity vector at rest and gives tilt in degrees. Pitch comes
        /// from Y against Z and roll from -X against Z, with yaw always 0. Example: a vehicle-frame
        /// vector (0, 0, 1) gives 0 and 0, while (0, 1, 1) gives a pitch of 45.
        /// </summary>
        public Geometry.Attitude CalcAttitude(Geometry.Vector3 accel)
        {
            var convertedAccel = this.DimensionConversionMatrix * accel;

            // Atan2 uses the signs of both arguments, so each angle covers −180 to 180 degrees
            // instead of the ±90 range of a plain arctangent.
            var roll = (float)(Math.Atan2(-convertedAccel.X, convertedAccel.Z) * (180 / Math.PI));
            var pitch = (float)(Math.Atan2(convertedAccel.Y, convertedAccel.Z) * (180 / Math.PI));

            return new Geometry.Attitude(pitch, roll, 0);
        }

        public Geometry.Vector3 Convert(Geometry.Vector3 vector)
        {
            return this.DimensionConversionMatrix * vector;
        }

        /// <summary>
        /// Treats the three angles as vector components. With these matrices that only swaps them
        /// and negates some; for example, the identity leaves (10, 20, 30) unchanged.
        /// </summary>
        public Geometry.Attitude Convert(Geometry.Attitude attitude)
        {
            var v = new Geometry.Vector3(attitude.X, attitude.Y, attitude.Z);

            var converted = this.DimensionConversionMatrix * v;

            return new Geometry.Attitude(converted.X, converted.Y, converted.Z);
        }
    }
}
