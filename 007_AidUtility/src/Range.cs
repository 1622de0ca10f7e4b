using System;

namespace Aid.Utility {
    /// <summary>
    /// 範囲を表します。
    /// </summary>
    public class Range {

        /// <summary>
        /// 範囲の最小値
        /// </summary>
        public double Low { get; set; }

        /// <summary>
        /// 範囲の最大値
        /// </summary>
        public double High { get; set; }

        /// <summary>
        /// 範囲を生成します。
        /// </summary>
        /// <param name="low">範囲の最小値</param>
        /// <param name="high">範囲の最大値</param>
        /// <exception cref="ArgumentException"></exception>
        public Range(double low, double high) {

            // Equal bounds are allowed, giving a zero-width range.
            if (high < low) {
                throw new ArgumentException();
            }

            Low = low;
            High = high;
        }

        /// <summary>
        /// 指定した範囲を含んでいるかどうか。境界値が一致していてもtrue。
        /// </summary>
        /// <param name="range">対象範囲</param>
        /// <returns>指定した範囲を含んでいればtrue</returns>
        public bool Contains(Range range) {

            // Both bounds are inclusive.
            return Low <= range.Low && range.High <= High;
        }

        /// <summary>
        /// 指定した範囲とのオーバーラップ状態を取得します。
        /// </summary>
        /// <param name="range">対象範囲</param>
        /// <returns>オーバーラップ状態</returns>
        public OverwrapStatus GetOverwrapStatus(Range range) {

            // The status describes where range (the target) lies relative to this instance (the
            // receiver). Touching bounds count as overlapping, and the checks run from low to
            // high.
            if (range.Low < Low) {

                if (range.High < Low) {

                    return OverwrapStatus.LowerSideIsolated;

                } else if (range.High <= High) {

                    return OverwrapStatus.LowerSideOverlapped;

                } else {
                    // The target starts below Low and ends above High, so it encloses this range.
                    return OverwrapStatus.ContainedIn;
                }

            } else if (range.Low <= High) {

                if(range.High <= High) {

                    return OverwrapStatus.Contains;

                } else {

                    return OverwrapStatus.HigherSideOverlapped;
                }

            } else {
                return OverwrapStatus.HigherSideIsolated;
            }
        }

        /// <summary>
        /// オーバーラップ状態
        /// </summary>
        public enum OverwrapStatus {

            // receiver:前者範囲 target:後者範囲
            LowerSideIsolated = -2, // target < receiver
            LowerSideOverlapped = -1, // target.Low < receiver.Low <= target.High <= receiver.High
            ContainedIn = 0, // receiver ⊆ target
            Contains = 1, // receiver ⊇ target
            HigherSideOverlapped = 2, // receiver.Low <= target.Low <= receiver.High < target.High
            HigherSideIsolated = 3, // receiver < target
        }
    }
}
