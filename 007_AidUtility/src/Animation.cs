/*
 * Plays a timed sequence of AnimationElement<T> segments laid end to end, turning an elapsed time
 * in milliseconds into a value. Add, Insert, Remove, RemoveAt and Clear edit the list and
 * subscribe to or unsubscribe from each element's TimeChanged event. Every such edit, and every
 * later change to an element's Time, runs ResetAnimationElements, which rewrites each
 * CumlativeStartTime and SequenceLong. GetValue maps the elapsed time into one pass of the
 * sequence according to RepeatTime, finds the element covering that moment, and asks it for the
 * value. Start times follow list order, so elements must be added in playback order.
 */
using System;
using System.Collections.Generic;

namespace Aid.Utility {

    /// <summary>
    /// アニメーションを行います。
    /// </summary>
    /// <typeparam name="T">アニメーション対象の値の型</typeparam>
    public class Animation<T> {

        /// <summary>
        /// 既定のアニメーション繰り返し回数
        /// </summary>
        public const int DefaultRepeatTime = 0;

        /// <summary>
        /// アニメーションの全AnimationElementの合計時間(ms)。0ならば計算できない。
        /// </summary>
        public int SequenceLong { get; private set; }

        /// <summary>
        /// アニメーション繰り返し回数。0なら繰り返さない、負なら無限アニメーション。
        /// </summary>
        public int RepeatTime { get; set; }

        /// <summary>
        /// 計算時におけるタイマーカウント起点
        /// </summary>
        public ulong RefTimerCount { get; set; }

        /// <summary>
        /// 前回アニメーションが行われたAnimationElementのIndex。高速化のために使用する。
        /// </summary>
        private int _LastTriggeredElementIndex;

        /// <summary>
        /// Elements in playback order; the sum of their Time values is SequenceLong, and each
        /// element's CumlativeStartTime is the sum of the Times before it.
        /// </summary>
        private List<AnimationElement<T>> _AnimationElements = new List<AnimationElement<T>>();

        public Animation() {
            RepeatTime = DefaultRepeatTime;
        }

        /// <summary>
        /// RefTimerCountの値を更新します。
        /// </summary>
        public void ResetRefTimerCount() {
            // GetValue() measures from this stamp; until this is called RefTimerCount is 0, so the
            // elapsed time is the raw TimerCount.
            RefTimerCount = TimerCountUtility.TimerCount;
        }

        /// <summary>
        /// アニメーションで算出された値を取得します。
        /// </summary>
        /// <returns>アニメーションで算出された値</returns>
        public T GetValue() {

            return GetValue((int)(TimerCountUtility.TimerCount - RefTimerCount));
        }

        /// <summary>
        /// アニメーションで算出された値を取得します。
        /// </summary>
        /// <param name="elapsedTime">RefTimerCountを基準として経過した時間(ms)</param>
        /// <returns>アニメーションで算出された値</returns>
        public T GetValue(int elapsedTime) {

            // Once the list holds an element, SequenceLong is nonzero because each Time is at
            // least 1, which keeps the division that follows valid.
            if(_AnimationElements.Count == 0) {
                throw new InvalidOperationException("There is no AnimationElement in the list.");
            }

            // 何回目のElapsedTimeなのか
            int sequenceTime = Calc.TrimValue(elapsedTime / SequenceLong, 0, RepeatTime);

            // 0以下にはならない。
            elapsedTime = Math.Max(elapsedTime, 0);

            // animationTimeの計算
            int animationTime;
            // With RepeatTime 2 and SequenceLong 1000, elapsed 2500 gives pass 2 and animationTime
            // 500. Elapsed 3500 gives pass 3, trimmed to 2, so animationTime is 1500, past the
            // end. A negative RepeatTime clamps the pass count to between -1 and 0, but the modulo
            // branch ignores it and loops forever.
            if (0 <= RepeatTime) {
                // 減算なので [ SequenceLong * sequenceTime ] == [ 0 to SequenceLong)の間。
                animationTime = elapsedTime - SequenceLong * sequenceTime;
            } else {
                // Modにすれば [ 0 to SequenceLong)の間。
                animationTime = elapsedTime % SequenceLong;
            }

            T returnValue = default;

            // 安全のため0以下にはならない。
            int elementsCount = _AnimationElements.Count;
            if (0 < elementsCount) {

                // animationTimeの時刻にあたるAnimationElementを探す
                int triggeredIndex = 0;
                int animationTimeInElement = 0;
                if(animationTime < 0) {
                    triggeredIndex = 0;
                } else if(SequenceLong <= animationTime){
                    // Time past the sequence end, reached only after the last repeat, picks the
                    // last element; its own GetValue clamps the offset to its Time, so the end
                    // value is held.
                    triggeredIndex = elementsCount - 1;
                } else {
                    // Probes at most once around the list, starting from the element found last
                    // time, so steady forward playback usually matches on the first or second
                    // probe.
                    for (int i = 0; i < elementsCount; i++) {

                        // 高速化ためにlastTriggeredElementIndexから検索、次のnextまで飛ぶ場合がある
                        triggeredIndex = (i + _LastTriggeredElementIndex) % elementsCount;
                        AnimationElement<T> element = _AnimationElements[triggeredIndex];
                        int startTime = element.CumlativeStartTime;
                        int endTime = startTime + element.Time;

                        // Trigger演算条件
                        if (startTime <= animationTime && animationTime < endTime) {
                            // animationTimeにあたるAnimationElementを発見？
                            break;
                        }
                    }
                }

                AnimationElement<T> triggeredElement = _AnimationElements[triggeredIndex];
                
                // animationTimeからAnimationElementの相対的な時刻を算出し
                animationTimeInElement = Math.Max(animationTime - triggeredElement.CumlativeStartTime, 0);

                // 値計算
                returnValue = triggeredElement.GetValue(animationTimeInElement);

                // lastTriggeredElementIndexは高速化のためのもの
                _LastTriggeredElementIndex = triggeredIndex;

                return returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// インデックスを指定して、AnimationElementを取得します。
        /// Indexの順に値変動アニメーションを定義してください。
        /// </summary>
        public AnimationElement<T> this[int index] {

            get {
                return _AnimationElements[index];
            }
        }

        /// <summary>
        /// AnimationElementを追加します。
        /// Indexの順に値変動アニメーションを定義してください。
        /// </summary>
        /// <param name="element">AnimationElement</param>
        public void Add(AnimationElement<T> element) {

            // Subscribing lets a later change to element.Time recompute the cumulative start times
            // and SequenceLong.
            element.TimeChanged += AnimationElement_TimeChanged;
            _AnimationElements.Add(element);
            ResetAnimationElements();
        }

        /// <summary>
        /// AnimationElementを挿入します。
        /// Indexの順に値変動アニメーションを定義してください。
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="element">AnimationElement</param>
        public void Insert(int index, AnimationElement<T> element) {

            element.TimeChanged += AnimationElement_TimeChanged;
            _AnimationElements.Insert(index, element);
            ResetAnimationElements();
        }

        /// <summary>
        /// すべてのAnimationElementを削除します。
        /// </summary>
        public void Clear() {

            // Every element is unsubscribed before the list is emptied, so removed elements no
            // longer trigger recomputation here.
            foreach( AnimationElement<T> e in _AnimationElements) { 

                e.TimeChanged -= AnimationElement_TimeChanged;
            }
            _AnimationElements.Clear();
            ResetAnimationElements();
        }

        /// <summary>
        /// AnimationElementをAnimationsから削除します。
        /// </summary>
        /// <param name="element">AnimationElement</param>
        public void Remove(AnimationElement<T> element) {

            element.TimeChanged -= AnimationElement_TimeChanged;
            _AnimationElements.Remove(element);
            ResetAnimationElements();
        }

        /// <summary>
        /// インデックスを指定して、AnimationElementをAnimationsから削除します。
        /// </summary>
        /// <param name="index">AnimationElement</param>
        public void RemoveAt(int index) {

            AnimationElement<T> element = _AnimationElements[index];
            Remove(element);
        }

        /// <summary>
        /// AnimationElementのTimeChangedを受信します。
        /// </summary>
        private void AnimationElement_TimeChanged(object? sender, EventArgs e) {
            ResetAnimationElements();
        }

        /// <summary>
        /// AnimationElementをリセットします。
        /// </summary>
        private void ResetAnimationElements() {

            // 終了時刻を計算 : CumlativeStartTime + Time
            int currentTime = 0;
            // Each element's start is the running total, and after the last one the total becomes
            // SequenceLong: Times 200, 300 and 500 give starts 0, 200 and 500 and SequenceLong
            // 1000. The search hint is reset afterwards because indices may have shifted.
            foreach (AnimationElement<T> element in _AnimationElements) {

                // 値を保存, 値が分かった次の要素の開始時刻を計算
                element.CumlativeStartTime = currentTime;
                currentTime += element.Time;

                // A negative running total means the int sum overflowed, and this is thrown rather
                // than stored.
                if(currentTime < 0) {
                    throw new InvalidOperationException("SequenceLong error.");
                }
            }

            // AnimationSequenceの全体の時間SequenceLong
            SequenceLong = currentTime;

            // アニメーション高速化のためのリセット
            _LastTriggeredElementIndex = 0;
        }
    }
}
