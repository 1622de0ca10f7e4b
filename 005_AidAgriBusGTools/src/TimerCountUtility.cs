/*
 * Converts the Stopwatch timestamp into whole milliseconds.
 */
using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// 起動からの経過時間を計測するマルチスレッドセーフなユーティリティクラス
    /// </summary>
    public static class TimerCountUtility
    {
        /// <summary>
        /// 起動時からの経過ミリ秒数
        /// </summary>
        public static UInt64 TimerCount
        {
            get
            {
                // Ticks times 1000, divided by ticks per second: 5,000,000,000 ticks at
                // 1,000,000,000 per second give 5000 ms.
                return (UInt64)(System.Diagnostics.Stopwatch.GetTimestamp() * 1000L) / (UInt64)System.Diagnostics.Stopwatch.Frequency;
            }
        }

    }
}
