/*
 * Returns the population standard deviation of an array: the square root of the mean squared
 * deviation from the average.
 */
using System;
using System.Linq;

namespace Aid.Utility {

    public class StandardDeviation {
        public static double CalcStandardDeviation( double[] array) {
            double avg = array.Average();
            double std = 0.0;

            foreach (double n in array) {
                std += (n - avg) * (n - avg);
            }

            return Math.Sqrt(std / array.Length);
        }
    }
}
