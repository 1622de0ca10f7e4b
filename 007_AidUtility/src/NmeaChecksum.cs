/*
 * Computes and checks an NMEA-style checksum: the XOR of every byte after the first character,
 * written as two uppercase hex digits after an asterisk.
 */
using System;
using System.Globalization;
using System.Text;

namespace Aid.Utility {

    /// <summary>
    /// NMEAチェックサムを計算します。
    /// </summary>
    public static class NmeaChecksum {

        /// <summary>
        /// 区切り文字として扱うchar配列
        /// </summary>
        private static char[] _Delimiter = ['\r', '\n', ','];

        /// <summary>
        /// テキストの最後にチェックサムが存在し、正しいかどうか
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <returns>テキストが有効かどうか</returns>
        public static bool IsChecksumValid(string text) {

            if (string.IsNullOrEmpty(text)) {
                return false;
            }

            // 末尾の改行・区切り文字を除く
            text = text.TrimEnd(_Delimiter);

            // Trailing CR, LF and comma characters were trimmed first, so the last two characters
            // left are taken as the hex digits.
            if(text.Length < 2) {
                return false;
            }

            // チェックサムを計算
            int checksum = 0;
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // XORs bytes 1 through Length - 4, skipping the leading character and the trailing '*'
            // plus two hex digits. For "$AB*03" that is 'A' XOR 'B', which is 0x03 and matches.
            for (int i = 1; i <= bytes.Length - 3 - 1; i++) {
                checksum ^= bytes[i];
            }

            // テキストからチェックサムの値を取得
            string hexString = text.Substring(text.Length - 2, 2);
            int hexValue = 0;
            if (int.TryParse(hexString, NumberStyles.HexNumber, null, out hexValue)
                && hexValue == checksum) {

                return true;
            }
            return false;
        }

        /// <summary>
        /// テキストにチェックサムを付与します。
        /// </summary>
        /// <param name="text">"$GPAAM,A,A,0.1,N,WPTNME"</param>
        /// <returns>"$GPAAM,A,A,0.1,N,WPTNME*[checksum]"</returns>
        /// <exception cref="ArgumentNullException">textがnullまたは空のとき</exception>
        public static string AddChecksum(string text) {

            if (string.IsNullOrEmpty(text)) {
                throw new ArgumentNullException(nameof(text));
            }

            // チェックサムを計算
            int checksum = 0;
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // XORs bytes 1 to Length - 1, skipping only the first character, so "$AB" yields 0x03
            // and the result "$AB*03".
            for (int i = 2; i <= bytes.Length; i++) {
                checksum ^= bytes[i - 1];
            }

            // チェックサムを付与 ( "*"込み )
            return $"{text}*{checksum:X2}";
        }
    }
}
