/*
 * Encodes IMU settings into a 62-byte payload: two 0xFF bytes, a 3x3 conversion matrix as nine
 * floats, two low-pass filter ratios and three gyro-drift floats. The Matrix and GyroDrift setters
 * copy their values into float arrays. UpdateBinaryData serialises those arrays plus the two
 * ratios and then runs UpdateCrc24. UpdateFromBinaryData only runs the base step, so a received
 * payload does not update these properties.
 */
using System.Buffers.Binary;
using Aid.Geometry;

namespace Aid.Messages.AgriBus
{
    public class GPlusImuConversionMatrixMessage : AgriBusMessage
    {
        #region Constants
        public const int FloatMatrixSize = 9;
        public const int FloatGyroCalSize = 3;
        public const byte GPlusImuConversionMatrixMessagePayloadLength = 62;

        #endregion

        #region Variables
        private Matrix3 _Matrix = Matrix3.Identity;
        private Attitude _GyroCal = Attitude.Zero;

        /// <summary>
        /// Filled only by the Matrix setter. Until Matrix is assigned, this holds nine zeros, not
        /// the identity stored in _Matrix, and those zeros are what UpdateBinaryData writes.
        /// </summary>
        private float[] FloatMatrix { get; } = new float[FloatMatrixSize];
        private float[] FloatGyroCal { get; } = new float[FloatGyroCalSize];

        // Public properties
        public Matrix3 Matrix
        {
            get => _Matrix;
            set
            {
                _Matrix = value;
                // Row-major order: M11, M12 and M13, then rows two and three, each cast to float.
                FloatMatrix[0] = (float)_Matrix.M11;
                FloatMatrix[1] = (float)_Matrix.M12;
                FloatMatrix[2] = (float)_Matrix.M13;
                FloatMatrix[3] = (float)_Matrix.M21;
                FloatMatrix[4] = (float)_Matrix.M22;
                FloatMatrix[5] = (float)_Matrix.M23;
                FloatMatrix[6] = (float)_Matrix.M31;
                FloatMatrix[7] = (float)_Matrix.M32;
                FloatMatrix[8] = (float)_Matrix.M33;
            }
        }

        public float SingleAntennaHeadingLowPassFilterRatio { get; set; }

        public float ImuAccelLowPassFilterRatio { get; set; }

        public Attitude GyroDrift
        {
            get => _GyroCal;
            set
            {
                _GyroCal = value;
                FloatGyroCal[0] = (float)_GyroCal.X;
                FloatGyroCal[1] = (float)_GyroCal.Y;
                FloatGyroCal[2] = (float)_GyroCal.Z;
            }
        }
        #endregion

        #region Constructors

        public GPlusImuConversionMatrixMessage()
            : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device)
        {

        }

        public GPlusImuConversionMatrixMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(GPlusImuConversionMatrixMessagePayloadLength, MessageTypeEnum.GPlusImuConversionMatrix, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion


        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Payload[0] = 0xFF;
            Payload[1] = 0xFF;

            for (int i = 0; i < FloatMatrixSize; i++)
            {
                // BitConverter gives the four bytes in the host's byte order. Float i goes to
                // offset 2 + 4i, so the matrix fills bytes 2..37.
                var structBytes = BitConverter.GetBytes(FloatMatrix[i]);
                structBytes.CopyTo(Payload[(2 + 4 * i)..]);
            }

            var singleAntennaHeadingLowPassFilterRatio = BitConverter.GetBytes(SingleAntennaHeadingLowPassFilterRatio);
            // The heading ratio goes to offset 38 and the accel ratio to 42. Float slot 11, bytes
            // 46..49, is not written by this method.
            singleAntennaHeadingLowPassFilterRatio.CopyTo(Payload[(2 + 4 * 9)..]);

            var imuAccelLowPassFilterRatio = BitConverter.GetBytes(ImuAccelLowPassFilterRatio);
            imuAccelLowPassFilterRatio.CopyTo(Payload[(2 + 4 * 10)..]);

            for (int i = 0; i < FloatGyroCalSize; i++)
            {
                var structBytes = BitConverter.GetBytes(FloatGyroCal[i]);
                // The gyro floats go to slots 12..14, bytes 50..61, ending exactly at the 62-byte
                // payload length.
                structBytes.CopyTo(Payload[(2 + 4 * (12 + i))..]);
            }

            UpdateCrc24();
        }

        /// <summary>
        /// Method to read the data from the byte array to the local variables
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();
        }

        /// <summary>
        /// Overwrites all data fields with the given GenericMessage object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.MessageType != MessageTypeEnum.GPlusImuConversionMatrix)
            {
                throw new ArgumentException();
            }

            // Only an exact 62-byte payload of this type is taken. The re-parse that follows
            // leaves Matrix, the ratios and GyroDrift unchanged.
            if (msg.PayloadLength != GPlusImuConversionMatrixMessagePayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion

    }
}
