/*
 * Maintains a list of Range intervals kept sorted by Low and merged so that none overlap or touch.
 * Add walks the list once: it inserts the new range, stretches an existing one, or stretches one
 * and then absorbs the following ranges it now covers. FillGap joins neighbours whose gap is
 * within a threshold. Both collect the indices of absorbed ranges in RemovingRangeIndexList and
 * delete them afterwards with RemoveRangeFrom. Stored Range objects are edited in place, and the
 * argument to Add may itself become a list entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Aid.Utility {
    public class RangeArray {

        /// <summary>
        /// 範囲を取得します。
        /// </summary>
        public List<Range> RangeList {
            get;
        } = new List<Range>();

        /// <summary>
        /// 削除範囲を取得します。
        /// </summary>
        private List<int> RemovingRangeIndexList {
            get;
        } = new List<int>();

        /// <summary>
        /// RangeArrayを生成します。
        /// </summary>
        public RangeArray() {

        }

        /// <summary>
        /// 範囲リストを空にします。
        /// </summary>
        public void Clear() {
            RangeList.Clear();
        }

        /// <summary>
        /// 範囲リストに範囲を追加します。重なる範囲は結合します。
        /// </summary>
        /// <param name="range">範囲</param>
        /// <exception cref="ArgumentException"></exception>
        public void Add(Range range) {

            // A null range raises ArgumentException, not ArgumentNullException.
            if(range == null) {
                throw new ArgumentException();
            }

            // サイズ０ ?
            if(RangeList.Count == 0) {
                RangeList.Add(range);
                return;
            }

            // Example: for [0-2], [4-6], [8-10] plus [1-9], record 0 stretches to [0-9] and
            // switches to merge mode. [4-6] lies inside it and is marked for removal. [8-10]
            // straddles 9, so record 0 becomes [0-10] and [8-10] is marked too, leaving only
            // [0-10].
            bool insertion = false;
            Range currentRecord = null!;

            // Cleared here because this list is an instance field that FillGap also uses.
            RemovingRangeIndexList.Clear();

            // 範囲リストの走査
            for (int i = 0; i < RangeList.Count; i++) {

                Range iRangeRecord = RangeList[i];
                // 前後から挿入?or貼り付け or 現在位置から結合
                bool isLastRecord = (i == RangeList.Count - 1);

                // 未挿入状態
                if (insertion == false) {

                    // If the new range ends below record i it is inserted at i. Otherwise,
                    // including when its High equals record i's Low, record i takes the new Low
                    // and, if it is larger, the new High.
                    if (range.Low < iRangeRecord.Low) {

                        // Lowerに(非)隔離
                        if (range.High < iRangeRecord.Low) {

                            // Lowerに隔離
                            RangeList.Insert(i, range);
                            break;

                        } else {

                            // Lowerにオーバーラップ
                            iRangeRecord.Low = range.Low;

                            // iのRangeが大きい場合 [ t i ]
                            if (iRangeRecord.High <= range.High) {

                                // 貼り付け
                                iRangeRecord.High = range.High;

                                // 次レコードへ結合
                                if (!isLastRecord) {
                                    // The stretched record may now reach later ranges, so the scan
                                    // continues in merge mode with it as currentRecord.
                                    insertion = true;
                                    currentRecord = iRangeRecord;
                                    continue;
                                }
                            }

                            // 現在位置で結合
                            break;
                        }

                    } else if (iRangeRecord.Low <= range.Low && range.Low <= iRangeRecord.High) {

                        // min V max 方向にオーバーラップ : [ i t i t ] [ i t t i ]
                        if (range.High <= iRangeRecord.High) {

                            // 完全にオーバーラップ : [ i t t i ]
                            break;

                        } else {

                            // オーバーラップ : [ i t i t ]
                            iRangeRecord.High = range.High;

                            // 次レコードへ結合
                            if (!isLastRecord) {
                                insertion = true;
                                currentRecord = iRangeRecord;
                                continue;
                            }

                            // 現在位置で結合
                            break;
                        }

                    } else if (isLastRecord) {

                        // 末尾に範囲が存在しない場合 : [ i ] [ t ]
                        RangeList.Add(range);

                        break;
                    }

                } else {

                    // 挿入済 (currentRecord != null)
                    // min V max 方向にオーバーラップ : [ s t t i ] [ s t i t i ]
                    if (currentRecord.High < iRangeRecord.Low) {

                        // 次の範囲が結合中の範囲より上にある場合は結合しない
                        break;

                    } else if (iRangeRecord.Low <= currentRecord.High && currentRecord.High <= iRangeRecord.High) {

                        // 最大値がオーバーラップ内の場合 : [ s t i t t ]
                        currentRecord.High = iRangeRecord.High;
                        // A record straddling currentRecord's High ends the merge: currentRecord
                        // takes that record's High and the record is marked for removal.
                        RemovingRangeIndexList.Add(i);

                        // 現在位置で終了
                        break;

                    } else { 
                    
                        // 全オーバーラップの場合  : [ s t t i i ]
                        RemovingRangeIndexList.Add(i);

                        // 走査レコード、ターゲットが末尾なら終了
                        if (isLastRecord) {
                            break;
                        }
                    }
                }
            }

            // Indices were added in ascending order, as RemoveRangeFrom requires.
            RemoveRangeFrom(RemovingRangeIndexList);
        }

        /// <summary>
        /// 範囲リストで隙間を埋めます。
        /// </summary>
        /// <param name="gapThreshold"> 最大のギャップ値</param>
        public void FillGap(double gapThreshold) {

            // リスト内の要素が1つの場合や空の場合、処理不要
            if (RangeList.Count < 2) return;

            // クリアしとく
            RemovingRangeIndexList.Clear();

            // 結合先の範囲
            Range mergeTarget = RangeList[0];

            // ギャップの一つ低い側
            for (int i = 0; i < RangeList.Count - 1; i++) {

                // Each range is compared with the merge target, not just its neighbour. For [0-1],
                // [1.5-2], [5-6] and threshold 1, the gap 0.5 merges the first two into [0-2], and
                // the gap 3 starts a new target at [5-6].
                var nextRange = RangeList[i + 1];

                // 結合先の最大値から次の最小値の幅が 指定したギャップ値以下の場合
                if (nextRange.Low - mergeTarget.High <= gapThreshold) {

                    // 同じ範囲に論理和して合体
                    mergeTarget.High = nextRange.High;

                    // 結合した範囲を削除リストに追加
                    RemovingRangeIndexList.Add(i + 1);
                } else {

                    mergeTarget = nextRange;
                }
            }

            RemoveRangeFrom(RemovingRangeIndexList);
        }

        /// <summary>
        /// 指定したインデックスの範囲を削除します。
        /// </summary>
        /// <param name="indexList">削除するインデックスのリスト(昇順)</param>
        private void RemoveRangeFrom(List<int> indexList) {

            // 逆順で削除してIndex整合性を守る
            for (int i = 0; i < indexList.Count; i++) {

                // Reading from the end keeps earlier indices valid while later ones are removed;
                // this relies on the index list being ascending.
                var indexToRemove = indexList[indexList.Count - 1 - i];

                // Indexが正常の場合のみRemoveAtを実行する
                if(indexToRemove >= 0 && indexToRemove < RangeList.Count) {

                    // Indexを指定して分離要素を削除
                    RangeList.RemoveAt(indexToRemove);
                } else {

                    // An index outside the list is written to the console and skipped.
                    Console.WriteLine("Invalid index: " + indexToRemove);
                }
            }

        }

        /// <summary>
        /// 文字列化します。
        /// </summary>
        public override string ToString() {

            StringBuilder sb = new StringBuilder();
            sb.Append("RangeArray : ");

            for(int i = 0; i < RangeList.Count; i++) {
                Range range = RangeList[i];
                // Each range is printed with three decimals, for example "(0.000 - 10.000) ".
                sb.Append($"({range.Low:0.000} - {range.High:0.000}) ");
            }
            return sb.ToString();
        }
    }
}
