namespace Aid.Utility {
    /// <summary>
    /// カウントアップするタイマー(ms)。
    /// </summary>
    public class CountUpTimer {

        /// <summary>
        /// タイマーのスタート時刻(ms)
        /// </summary>
        public ulong StartedTimerCount { get; set; }

        /// <summary>
        /// タイマースタートからの経過時間(ms)
        /// </summary>
        public int ElapsedTime => ((int)(TimerCountUtility.TimerCount - StartedTimerCount));

        /// <summary>
        /// カウント目標時刻(ms)
        /// </summary>
        public int TargetTime { get; set; }

        /// <summary>
        /// タイマーが時刻経過で発火した時にtrueとなる
        /// </summary>
        public bool Fired => TargetTime <= ElapsedTime;

        /// <summary>
        /// CountUpTimerを生成します。
        /// </summary>
        public CountUpTimer() {
            Reset();
        }

        /// <summary>
        /// CountUpTimerを生成します。発火目標時刻と起動時刻を設定します。
        /// </summary>
        /// <param name="targetTime">カウントアップの発火目標時刻(ms)</param>
        public CountUpTimer(int targetTime) {
            // Setting the target also sets the start time, so a new timer is running as soon as it
            // is constructed.
            SetTargetTime(targetTime);
        }

        /// <summary>
        /// カウントアップの発火目標時刻と起動時刻を設定します。
        /// </summary>
        /// <param name="targetTime">カウントアップの発火目標時刻(ms)</param>
        public void SetTargetTime(int targetTime) {
            TargetTime = targetTime;
            Reset();
        }

        /// <summary>
        /// タイマーを起動時刻をリセットします。
        /// </summary>
        public void Reset() {

            StartedTimerCount = TimerCountUtility.TimerCount;
        }
    }
}
