using System;
using System.Diagnostics;

namespace Aid.Utility {

    /// <summary>
    /// タイマーで使用されているStopwatch.GetTimestamp()の値を取扱います。
    /// </summary>
    public static class TimerCountUtility {

        /// <summary>
        /// タイマーカウントの値(ms) ※丸め込み
        /// </summary>
        public static ulong TimerCount => (ulong)((UInt128)(ulong)Stopwatch.GetTimestamp() * 1000UL / (ulong)Stopwatch.Frequency);

        /// <summary>
        /// タイマーカウントの値(0.1ms単位、10で1ms)
        /// </summary>
        public static ulong TimerCountTicks => (ulong)((UInt128)(ulong)Stopwatch.GetTimestamp() * 10000UL / (ulong)Stopwatch.Frequency);
    }
}
