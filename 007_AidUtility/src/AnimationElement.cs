/*
 * Holds one timed segment of an animation: a start value, an end value, a duration in milliseconds
 * of at least 1, and a handler that blends the two values from a time ratio. The static factory
 * methods build linear double and float segments. Animation<T> sets CumlativeStartTime and listens
 * to TimeChanged, which the Time setter raises on every assignment, so editing Time re-lays the
 * whole sequence.
 */
using System;

namespace Aid.Utility {
    /// <summary>
    /// アニメーションの要素です。
    /// </summary>
    public static class AnimationElement {

        public static AnimationElement<double> GetLinearAnimationDouble(double startValue, double endValue, int time) {

            return new AnimationElement<double>(
                startValue,
                endValue,
                time,
                delegate (double timeRatio, double start, double end) {
                    // Linear blend: with start 10, end 30 and ratio 0.25 the result is 15.
                    return (end - start) * timeRatio + start;
                }
                );
        }

        public static AnimationElement<float> GetLinearAnimationFloat(float startValue, float endValue, int time) {

            return new AnimationElement<float>(
                startValue,
                endValue,
                time,
                delegate (double timeRatio, float start, float end) {
                    // The double ratio is narrowed to float before blending.
                    return ((end - start) * (float)timeRatio) + start;
                }
                );
        }
    }

    /// <summary>
    /// アニメーションの要素です。
    /// </summary>
    /// <typeparam name="T">アニメーション対象の値の型</typeparam>
    public class AnimationElement<T> {

        /// <summary>
        /// 全体アニメーションにおける累積開始時刻
        /// </summary>
        internal int CumlativeStartTime { get => _CumlativeStartTime; set => _CumlativeStartTime = value; }

        /// <summary>
        /// 開始値
        /// </summary>
        public T StartValue { get; set; }

        /// <summary>
        /// 終了値
        /// </summary>
        public T EndValue { get; set; }

        /// <summary>
        /// このElementの時間(ms)
        /// </summary>
        public int Time { get => _Time; set { _Time = Math.Max(value, 1); TimeChanged?.Invoke(this, EventArgs.Empty); } }

        /// <summary>
        /// TimeChangedが発生したら反応する
        /// </summary>
        internal event EventHandler<EventArgs>? TimeChanged;

        /// <summary>
        /// 累積開始時刻の値を格納
        /// </summary>
        private int _CumlativeStartTime;

        /// <summary>
        /// 時間の値を格納
        /// </summary>
        private int _Time;

        /// <summary>
        /// アニメーションの計算方法
        /// </summary>
        private AnimationElementHandler<T> _Handler;

        /// <summary>
        /// AnimationElementを生成します。
        /// </summary>
        /// <param name="startValue">開始値</param>
        /// <param name="endValue">終了値</param>
        /// <param name="time">時間(ms)</param>
        /// <param name="elementHandler">アニメーションの計算方法</param>
        /// <exception cref="ArgumentException">timeが0以下のとき発生</exception>
        /// <exception cref="ArgumentNullException">elementHandlerがnullのとき発生</exception>
        public AnimationElement(
            T startValue,
            T endValue,
            int time,
            AnimationElementHandler<T> elementHandler) {

            // A positive time is required here, even though the Time setter on its own would raise
            // a smaller value to 1.
            if (time <= 0) {
                throw new ArgumentException("Time should not be under 0.", nameof(time));
            }
            if (elementHandler is null) {
                throw new ArgumentNullException(nameof(elementHandler));
            }

            StartValue = startValue;
            EndValue = endValue;
            _Handler = elementHandler;
            // Time is set last through its setter, which raises TimeChanged; nothing can be
            // subscribed yet because construction has not returned.
            Time = time;
        }

        /// <summary>
        /// 値を取得します。
        /// </summary>
        /// <param name="elapsedTime">経過時間(ms)</param>
        internal T GetValue(int elapsedTime) {

            // The offset is clamped to the range 0 to _Time before dividing, so the ratio is
            // always between 0 and 1: with _Time 200, an offset of 50 gives 0.25 and an offset of
            // 900 gives 1.
            double timeRatio = (double)Calc.TrimValue(elapsedTime, 0, _Time) / (double)_Time;
            return _Handler(timeRatio, StartValue, EndValue);
        }
    }
}
