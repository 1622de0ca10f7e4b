/*
 * Smooths a stream of samples with a first-order exponential filter. It also tracks exponentially
 * weighted averages of the samples and of their squares, from which a variance is derived.
 * SetNewValue feeds one sample; while Valid is false, that sample seeds all three values through
 * Reset.
 */
namespace Aid.Utility {
    /// <summary>
    /// ローパスフィルターです。
    /// </summary>
    public class LowPassFilter {

        /// <summary>
        /// 既定の単位時間当たりのサンプリングデータの反映度
        /// </summary>
        public const double DefaultRatio = 1.0;

        /// <summary>
        /// フィルターの計算結果が有効かどうか
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// フィルターによる計算結果 ローパスフィルターで処理されたサンプリングデータ
        /// </summary>
        public double FilteredValue { get; private set; }

        /// <summary>
        /// フィルターに流したデータの平均値
        /// </summary>
        public double Average { get; private set; }

        /// <summary>
        /// フィルターに流したデータの自乗の平均値
        /// </summary>
        public double SquaredAverage { get; private set; }

        /// <summary>
        /// フィルターに流したデータの分散
        /// </summary>
        public double Valiance {
            // Variance is the mean of squares minus the squared mean, both weighted the same way
            // as the filter.
            get { return SquaredAverage - Average * Average; }
        }

        /// <summary>
        /// 単位時間当たりのサンプリングデータの反映度; Ts/Tc
        /// </summary>
        public double Ratio { get; set; } = DefaultRatio;

        /// <summary>
        /// LowPassFilterを生成します。
        /// </summary>
        public LowPassFilter() {

        }

        /// <summary>
        /// フィルター結果を無効にします。
        /// </summary>
        public void Clear(bool clearValue) {

            if (clearValue) {

                FilteredValue = 0;
                Average = 0;
                SquaredAverage = 0;

            } else {

                // Keeping the value seeds the averages from it. Because Valid becomes false,
                // though, the next SetNewValue calls Reset and replaces all three with the new
                // sample.
                Average = FilteredValue;
                SquaredAverage = FilteredValue * FilteredValue;
            }
            Valid = false;
        }

        /// <summary>
        /// フィルターの計算結果を更新します。
        /// </summary>
        /// <param name="val">新たなマスター位置となる値</param>
        public void Reset(double val) {

            FilteredValue = val;
            Average = val;
            SquaredAverage = val * val;
            Valid = true;
        }

        /// <summary>
        /// フィルターに新たな値を与えた時にローパスフィルターの計算を行います。
        /// </summary>
        /// <param name="val">新たな値</param>
        /// <returns>ローパスフィルター計算後の値</returns>
        public double SetNewValue(double val) {

            if (!Valid) {

                Reset(val);

            } else {

                Average = (Average * (1.0 - Ratio)) + (val * Ratio);
                SquaredAverage = (SquaredAverage * (1.0 - Ratio)) + ((val * val) * Ratio);
            }

            double diff = val - FilteredValue;
            // Each sample moves the output by Ratio of the gap: with Ratio 0.25, output 10 and
            // sample 18, the output becomes 12. With Ratio 1 the output equals the latest sample.
            FilteredValue += diff * Ratio;

            return FilteredValue;
        }
    }
}
