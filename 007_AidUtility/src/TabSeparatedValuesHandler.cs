/*
 * Parses tab-indented text into nested dictionaries, taking the number of leading empty cells in a
 * row as its depth. A row whose first non-empty cell is its last cell is a heading: it gets a new
 * child dictionary under its parent and is pushed on two parallel stacks of dictionaries and keys.
 * Any other row is a data row, stored as its cell array in a list held in the current heading's
 * dictionary under that heading's own name. A heading at the same depth replaces its sibling on
 * the stacks, and a shallower heading pops back to its parent.
 */
using System;
using System.Collections.Generic;

namespace Aid.Utility {
    /// <summary>
    /// (構造体化された)タブ区切りの値を操作をします。
    /// </summary>
    public static class TabSeparatedValuesHandler {

        private const char _TabChar = '\t';
        private const char _CRChar = '\r';
        private const char _LFChar = '\n';
        private const string _TabString = "\t";

        /// <summary>
        /// valueTextをデコードして、stringEasyRestoration用のDictionaryを作り出す。
        /// </summary>
        /// <param name="text">値</param>
        /// <param name="startColumn">データの開始列数(1～)</param>
        /// <returns>復元用のDictionary</returns>
        public static Dictionary<string, object> DecodeTsvStringToRestore(string text, int startColumn) {

            if (text == null) {
                throw new ArgumentNullException(nameof(text));
            }

            string[] rows = text.Split(_LFChar);

            // レストア用のdictを作成する
            Dictionary<string, object> rootDict = new Dictionary<string, object>();

            // 親と子供の位置指定
            Stack<object> dictPointerStack = new Stack<object>();
            Stack<object> keyPointerStack = new Stack<object>();
            dictPointerStack.Push(rootDict);
            // The root sits at the bottom of the stack with the empty key, so data rows before any
            // heading land in a list under "" in the root.
            keyPointerStack.Push("");

            // -1 marks that no row has been read yet, which lets the first heading start at any
            // depth.
            int lastDepthValue = -1;
            for (int i = 0; i < rows.Length; i++) {

                // 行ごとに見る
                int trimmedTabLength = -1;
                string row = rows[i].TrimEnd(_CRChar);

                // データの開始列の値が存在する場合、
                string[] columnValues = row.Split(_TabChar);
                // The search starts at column startColumn - 1, clamped into the row, so cells left
                // of it never set the depth. A row with nothing from there on keeps -1 and is
                // skipped.
                for (int j = Calc.TrimValue(startColumn - 1, 0, columnValues.Length); j < columnValues.Length; j++) {

                    // 文字が存在する場合
                    if (columnValues[j] != null && columnValues[j].Length > 0) {

                        // インデントの深さ ＝ 全区切りの値(\t)から最初のコラム以降の文字が存在する箇所を取得
                        trimmedTabLength = j;
                        break;
                    }
                }

                // 文字が存在しない場合はスキップする
                if (trimmedTabLength >= 0) {

                    // トリムする TabChar："hoge[]\t[]value1[]\t[]value2"
                    string[] trimmedRow = row.Trim(_TabChar).Split(_TabChar);

                    // 前の記録と深さが異なる場合 a: 行の階層変動
                    if (trimmedTabLength != lastDepthValue) {

                        // Tabが最後（子要素の値が未定義）の場合、深さを計算する
                        if (trimmedTabLength == columnValues.Length - 1) {

                            // A heading more than one level deeper than the previous row stops
                            // parsing, and the dictionary built so far is returned.
                            if(trimmedTabLength - lastDepthValue > 1 && lastDepthValue >= 0) {

                                // root以外で階層をいくつもスキップした場合は把握できないので終了
                                break;
                            }

                            // 1. 前回の記録より浅い場合
                            if (trimmedTabLength < lastDepthValue) {

                                // 階層を減らす
                                while (dictPointerStack.Count > trimmedTabLength - Math.Max(startColumn - 1, 0) + 1) {

                                    // Pops until the stack holds the root plus one entry per level
                                    // above this heading. With startColumn 1, a heading at depth 1
                                    // leaves two entries, so its parent is on top.
                                    dictPointerStack.Pop();
                                    keyPointerStack.Pop();
                                }
                            }

                            // 新しい区切りを生み出す
                            Dictionary<string, object> newDict = new Dictionary<string, object>();
                            string newKey = columnValues[trimmedTabLength];
                            Dictionary<string, object> parent = (Dictionary<string, object>)dictPointerStack.Peek();
                            // A repeated key under the same parent keeps the first dictionary. The
                            // new one is still pushed, so rows under the repeat go into a
                            // dictionary that is not linked to the result.
                            if (!parent.ContainsKey(newKey)) {
                                parent.Add(newKey, newDict);
                            }

                            // 新しい記録に紐づけをする
                            dictPointerStack.Push(newDict);
                            keyPointerStack.Push(newKey);

                        } else {

                            // 2. 子供の値が記録された場合

                            // 子供の配列を生み出す
                            ((Dictionary<string, object>)dictPointerStack.Peek()).TryAdd((string)keyPointerStack.Peek(), new List<object>());

                            // レストア用の子供の値を保存
                            ((List<object>)((Dictionary<string, object>)dictPointerStack.Peek())[(string)keyPointerStack.Peek()]).Add(trimmedRow);
                        }

                        // Example: rows "A", "\tB" and "\t\tx\ty" give root["A"] = dA and dA["B"]
                        // = dB, with dB["B"] holding one row ["x", "y"].
                        lastDepthValue = trimmedTabLength;

                    } else {

                        // s: 前行と同じインデントの深さ a: 階層の変動なし
                        if (trimmedTabLength == columnValues.Length - 1) {

                            // a-1: 末尾まで階層がない場合(区切りを次に繋げる)
                            // 同じ深さの前の区切りをスタックから外す
                            dictPointerStack.Pop();
                            // The sibling at the same depth is popped first, so the parent is on
                            // top when the new key is added.
                            keyPointerStack.Pop();

                            Dictionary<string, object> newDict = new Dictionary<string, object>();
                            string newKey = columnValues[trimmedTabLength];
                            Dictionary<string, object> parent = (Dictionary<string, object>)dictPointerStack.Peek();
                            if (!parent.ContainsKey(newKey)) {
                                parent.Add(newKey, newDict);
                            }
                            dictPointerStack.Push(newDict);
                            keyPointerStack.Push(newKey);

                        } else {

                            // a-2: 子供の値が存在した場合
                            // レストア用の子供の値を保存
                            ((List<object>)((Dictionary<string, object>)dictPointerStack.Peek())[(string)keyPointerStack.Peek()]).Add(trimmedRow);
                        }
                    }
                }
            }

            return rootDict;
        }
    }
}
