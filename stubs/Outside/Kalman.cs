// Stand-in for KalmanDemo.Kalman1D, an outside one-dimensional Kalman filter that is not in this tree. AgriBusCore
// only creates it and sets its noise terms and start state with Reset; the filter step is never called.
namespace KalmanDemo
{
    public class Kalman1D
    {
        private double ProcessNoiseX, ProcessNoiseV, MeasurementNoise, Covariance, Estimate;

        /// <summary>Process noise of value and rate, measurement noise, start covariance and start value.</summary>
        public void Reset(double qx, double qv, double r, double pd, double ix)
        {
            (ProcessNoiseX, ProcessNoiseV, MeasurementNoise, Covariance, Estimate) = (qx, qv, r, pd, ix);
        }
    }
}
