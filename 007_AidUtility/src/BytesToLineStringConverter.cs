/*
 * Splits an incoming byte stream into lines held in a fixed ring of byte buffers, and hands
 * completed lines back as UTF-8 strings or raw buffers. AppendByteArray writes bytes into the line
 * at LineWriteCursor and moves to the next slot on CR or LF. GetNextLine and TryGetNextLineBuffer
 * read slots from LineReadCursor up to, but not including, the line still being written. When the
 * writer laps the reader, the oldest line is dropped and LineOverflow is raised. When one line
 * reaches its byte limit, its write position wraps to 0 and LineBufferOverflow is raised.
 */
using System;
using System.Text;

namespace Aid.Utility {

    /// <summary>
    /// バイト配列を文字列のラインに変換します。
    /// </summary>
    public class BytesToLineStringConverter {

        /// <summary>
        /// 既定の1ラインあたりのバイト数
        /// </summary>
        public const int DefaultLineStringLength = 1024;

        /// <summary>
        /// 既定のラインバッファー数
        /// </summary>
        public const int DefaultNumOfBufferLine = 20;

        /// <summary>
        /// 改行コード(\r)の数値
        /// </summary>
        public const byte CR = 13;

        /// <summary>
        /// 改行コード(\n)の数値
        /// </summary>
        public const byte LF = 10;

        /// <summary>
        /// 1ラインあたりのバイト数
        /// </summary>
        private int LineStringLength { get; set; }

        /// <summary>
        /// ラインバッファー数
        /// </summary>
        private int NumOfBufferLine { get; set; }

        /// <summary>
        /// 直前に書き込みの際、末尾に改行コードを書き込んでいるか。
        /// </summary>
        private bool LastCharIsDelimiter { get; set; }

        /// <summary>
        /// 次の読み取りを行うラインのカーソル。
        /// </summary>
        private int LineReadCursor { get; set; }

        /// <summary>
        /// 次の書き込みを行うラインのカーソル。
        /// </summary>
        private int LineWriteCursor { get; set; }

        /// <summary>
        /// 次の書き込みを行うラインのバイト配列内のカーソル位置。
        /// </summary>
        private int LineByteWriteCursor { get; set; }

        /// <summary>
        /// 文字列ラインのバイト配列
        /// </summary>
        private byte[][] LineBuffer { get; set; }

        /// <summary>
        /// 各行の文字列長
        /// </summary>
        private int[] LineLengthBuffer { get; set; }

        /// <summary>
        /// ライン上限に達したとき発生
        /// </summary>
        public event EventHandler<EventArgs>? LineBufferOverflow;

        /// <summary>
        /// ラインオーバーしたとき発生
        /// </summary>
        public event EventHandler<EventArgs>? LineOverflow;

        /// <summary>
        /// BytesToLineStringConverterを生成します。
        /// </summary>
        public BytesToLineStringConverter() : this(DefaultLineStringLength, DefaultNumOfBufferLine) {

        }

        /// <summary>
        /// BytesToLineStringConverterを生成します。
        /// </summary>
        /// <param name="lineStringLength">ラインの最大文字数</param>
        /// <param name="numOfBufferLine">バッファーライン数</param>
        /// <exception cref="ArgumentOutOfRangeException">パラメーターが0以下の場合に発生</exception>
        public BytesToLineStringConverter(int lineStringLength, int numOfBufferLine) {

            // Both sizes must be positive because they serve as modulo divisors for the cursors.
            if(lineStringLength <= 0) {
                throw new ArgumentOutOfRangeException(nameof(lineStringLength));
            }
            if (numOfBufferLine <= 0) {
                throw new ArgumentOutOfRangeException(nameof(numOfBufferLine));
            }

            LineStringLength = lineStringLength;
            NumOfBufferLine = numOfBufferLine;
            // All buffers are allocated once here; nothing later resizes them.
            LineBuffer = new byte[NumOfBufferLine][];
            for(int i = 0; i < NumOfBufferLine; i++) {
                LineBuffer[i] = new byte[LineStringLength];
            }
            LineLengthBuffer = new int[NumOfBufferLine];
        }

        /// <summary>
        /// ラインの文字列を取得します。既にラインはリードされています。
        /// </summary>
        /// <returns>ラインの文字列</returns>
        public string GetNextLine() {

            if(TryGetNextLineBuffer(out byte[] lineBuffer, out int lineLength)) {
                return Encoding.UTF8.GetString(lineBuffer, 0, lineLength);
            }
            // An empty string is returned both when no line is waiting and for an empty line;
            // TryGetNextLineBuffer tells the two apart.
            return string.Empty;
        }
            
        /// <summary>
        /// ラインの文字列を取得します。既にラインはリードされています。
        /// </summary>
        /// <returns>ラインの文字列</returns>
        public bool TryGetNextLineBuffer(out byte[] lineBuffer, out int lineLength) {

            bool lineRead = false;
            // lineBuffer is null when false is returned. When true is returned it is the internal
            // slot array itself, so its contents change once the writer comes back round to that
            // slot.
            lineBuffer = null!;
            lineLength = 0;

            // 記録ラインがある ? 
            if (LineReadCursor != LineWriteCursor) {
                lineBuffer = LineBuffer[LineReadCursor];
                lineLength = LineLengthBuffer[LineReadCursor];

                // InclimentCounter
                IncleaseLineReadCursor();

                lineRead = true;
            }

            return lineRead;
        }

        /// <summary>
        /// バイト配列からラインの処理を行います。
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        public void AppendByteArray(byte[] buffer) {

            AppendByteArray(buffer.AsSpan());
        }

        /// <summary>
        /// バイト配列からラインの処理を行います。
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        /// <param name="startIndex">開始インデックス</param>
        /// <param name="length">サイズ</param>
        public void AppendByteArray(byte[] buffer, int startIndex, int length) {

            AppendByteArray(buffer.AsSpan(startIndex, length));
        }

        /// <summary>
        /// バイト配列からラインの処理を行います。
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        public void AppendByteArray(ReadOnlySpan<byte> buffer) {

            foreach (byte b in buffer) {

                // 改行コードの場合は改行の準備をする
                if (b == CR || b == LF) {

                    if (!LastCharIsDelimiter) {

                        LastCharIsDelimiter = true;
                        IncleaseLineWriteCursor();
                        LineByteWriteCursor = 0;
                        // The new slot's length is zeroed at once, so a slot reused after wrapping
                        // does not report its old length.
                        LineLengthBuffer[LineWriteCursor] = 0;

                    } else {

                        // 直前の文字が改行コードの場合は何もしない
                        LastCharIsDelimiter = false;
                    }

                } else {

                    // 改行コード以外
                    LastCharIsDelimiter = false;
                    // The byte goes in at the current column; IncreaseLineByteWriteCursor records
                    // the new length right after.
                    LineBuffer[LineWriteCursor][LineByteWriteCursor] = b;

                    IncreaseLineByteWriteCursor();
                }
            }
        }

        /// <summary>
        /// LineByteWriteCursorをインクリメントします。
        /// </summary>
        private void IncreaseLineByteWriteCursor() {

            // With LineStringLength 4, the fourth byte of a line moves the cursor from 3 to 0,
            // records length 0 and raises LineBufferOverflow; the fifth byte then overwrites
            // column 0 of the same line.
            LineByteWriteCursor = (LineByteWriteCursor + 1) % LineStringLength;
            LineLengthBuffer[LineWriteCursor] = LineByteWriteCursor;

            // 規定長さに達したとき
            if (LineByteWriteCursor == 0) {

                LineBufferOverflow?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// LineReadCursorをインクリメントします。
        /// </summary>
        private void IncleaseLineReadCursor() {

            LineReadCursor = (LineReadCursor + 1) % NumOfBufferLine;
        }

        /// <summary>
        /// 読み書きカーソルをリセットし、データを破棄します。
        /// </summary>
        public void Clear() {

            // Only the cursors are rewound; buffered bytes, recorded lengths and
            // LastCharIsDelimiter stay as they are.
            LineReadCursor = 0;
            LineWriteCursor = 0;
            LineByteWriteCursor = 0;
        }

        /// <summary>
        /// LineWriteCursorをインクリメントします。
        /// </summary>
        private void IncleaseLineWriteCursor() {

            LineWriteCursor = (LineWriteCursor + 1) % NumOfBufferLine;

            // 読み込みカーソルも更新する
            if (LineWriteCursor == LineReadCursor) {

                IncleaseLineReadCursor();

                // ラインの上限に達したことを通知
                LineOverflow?.Invoke(this, EventArgs.Empty);                
            }
        }
    }
}
