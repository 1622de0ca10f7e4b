/*
 * Gathers numeric helpers: generic minimum, maximum and clamping for IComparable<T> values, a
 * piecewise-linear weighting around a center, conversion between decimal degrees and a packed
 * degrees-and-minutes form, and angle wrapping. Animation, AnimationElement, ControlledValue and
 * the TSV parser rely on TrimValue for range clamping.
 */
using System;

namespace Aid.Utility {
    
    /// <summary>
    /// 計算を提供します。
    /// </summary>
    public static class Calc {

        /// <summary>
        /// 角度をラジアンに変換するための値
        /// </summary>
        public const double DegreeToRadian = Math.PI / 180.0;

        /// <summary>
        /// ラジアンを角度に変換するための値
        /// </summary>
        public const double RadianToDegree = 180.0 / Math.PI;

        /// <summary>
        /// 小さい方の値を取得します。
        /// </summary>
        /// <typeparam name="T">比較できる型(IComparable)</typeparam>
        /// <param name="val1">値1</param>
        /// <param name="val2">値2</param>
        /// <returns>val1とval2を比較した時の小さい方の値</returns>
        public static T Min<T>(T val1, T val2) where T : IComparable<T> {

            // On a tie val1 is returned.
            return ((0 >= val1.CompareTo(val2)) ? val1 : val2);
        }

        /// <summary>
        /// 大きい方の値を取得します。
        /// </summary>
        /// <typeparam name="T">比較できる型(IComparable)</typeparam>
        /// <param name="val1">値1</param>
        /// <param name="val2">値2</param>
        /// <returns>val1とval2を比較した時の大きい方の値</returns>
        public static T Max<T>(T val1, T val2) where T : IComparable<T> {

            // On a tie val2 is returned.
            return ((0 >= val1.CompareTo(val2)) ? val2 : val1);
        }

        /// <summary>
        /// 値をstartとendの間に収めます。
        /// </summary>
        /// <typeparam name="T">比較できる型(IComparable)</typeparam>
        /// <param name="value">値</param>
        /// <param name="start">開始値</param>
        /// <param name="end">終了値</param>
        /// <returns>startとendの範囲内に収めた値</returns>
        public static T TrimValue<T>(this T value, T start, T end) where T : IComparable<T> {

            // The bounds are ordered first, so reversed bounds work: TrimValue(12, 10, 0) gives 10
            // and TrimValue(-3, 10, 0) gives 0.
            return Min(Max(value, Min(start, end)), Max(start, end));
        }

        /// <summary>
        /// 中心値からの距離に応じて、中心出力値と外側出力値の間で線形に補間した値を取得します。
        /// </summary>
        /// <param name="pos">対象値</param>
        /// <param name="pos_center">中心値</param>
        /// <param name="range_center">中心範囲</param>
        /// <param name="range_outer">外側範囲</param>
        /// <param name="value_center">中心出力値</param>
        /// <param name="value_outer">外側出力値</param>
        /// <returns>加重後の値</returns>
        /// <exception cref="ArgumentException"></exception>
        public static double CenterWeightedValue(double pos, double pos_center, double range_center, double range_outer, double value_center, double value_outer) {

            // This check compares the signed ranges, while the interpolation below uses their
            // absolute values.
            if (range_outer < range_center) {
                throw new ArgumentException();
            }

            double value;

            double diff = Math.Abs(pos - pos_center);
            double r1 = Math.Abs(range_center);
            double r2 = Math.Abs(range_outer);

            // When both radii are equal, every diff falls into one of the first two branches, so
            // the slope below never divides by zero.
            if (diff <= r1) {
                value = value_center;

            } else if (r2 <= diff) {
                value = value_outer;

            } else {
                // With center 5, radii 1 and 3, and outputs 10 and 0, pos 7 gives diff 2 and slope
                // -5, so the result is 5.
                double a = (value_outer - value_center) / (r2 - r1);
                value = value_center + a * (diff - r1);
            }

            return value;
        }

        /// <summary>
        /// 10進法の値を60進法に変換します。
        /// </summary>
        public static double ToDegreeMinutes(double deg) {

            int sign = Math.Sign(deg);
            double absDeg = Math.Abs(deg);

            // Packs whole degrees times 100 plus the minutes: 35.5 becomes 3530, and -35.5 becomes
            // -3530.
            return sign * ((int)absDeg * 100 + (absDeg - (int)absDeg) * 60);
        }

        /// <summary>
        /// 60進法の値を10進法変換します。
        /// </summary>
        public static double ToDegree(double degMin) {

            int sign = Math.Sign(degMin);
            degMin = Math.Abs(degMin);

            // Reverses the packing: 3530 gives 35 whole degrees and 30 minutes, so 35.5.
            int ideg = (int)(degMin / 100);

            double rdegMin = degMin - ideg * 100;

            return sign * (ideg + (rdegMin / 60));
        }

        #region 数値変換

        /// <summary>
        /// 角度に変換します。360度単位で値を丸めます。
        /// </summary>
        /// <param name="deg">角度(-719.99～720.0)</param>
        /// <returns>変換後の角度(0.0～360.0)</returns>
        public static double ConvertDegree360(double deg) {

            deg = deg % 360.0;
            // C# % keeps the sign of the dividend, so adding 360 and reducing again maps negatives
            // into range: -30 becomes 330, and 720 becomes 0.
            deg = (deg + 360.0) % 360.0;

            return deg;
        }

        /// <summary>
        /// 角度に変換します。180度単位で値を丸めます。
        /// </summary>
        /// <param name="deg">角度(-360～360.0)</param>
        /// <returns>変換後の角度(-180.0～180.0)</returns>
        public static double ConvertDegree180(double deg) {

            deg = ConvertDegree360(deg);

            // Only values above 180 shift down, so 180 stays 180 and 270 becomes -90.
            deg = (180.0 < deg ? deg - 360.0 : deg);

            return deg;
        }

        #endregion
    }
}
