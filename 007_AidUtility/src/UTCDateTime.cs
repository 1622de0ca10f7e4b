/*
 * Converts between DateTime values and UTC timestamps in the fixed text form
 * yyyy-MM-dd'T'HH:mm:ss.fff'Z'. Every method formats and parses with the invariant culture, so
 * results do not depend on the machine's locale.
 */
using System;
using System.Globalization;

namespace Aid.Utility {

    /// <summary>
    /// UTC時刻のデータを操作します。
    /// </summary>
    public static class UTCDateTime {

        /// <summary>
        /// UTC時刻をミリ秒単位で取扱う際のフォーマット
        /// </summary>
        public const string MILLISEC_FORMAT = @"yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        /// <summary>
        /// ローカルタイムをUTC時刻のミリ秒単位を取扱う際のフォーマットの文字列に変換します。
        /// </summary>
        /// <param name="localTime">ローカルタイム</param>
        /// <returns>UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列</returns>
        public static string ToUTCString(this DateTime localTime) {

            // ToUniversalTime treats a DateTime of unspecified kind as local and keeps a UTC one
            // unchanged before formatting to milliseconds.
            return localTime.ToUniversalTime().ToString(MILLISEC_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列を、ローカルタイムに変換します。
        /// </summary>
        /// <param name="utcTimeString">UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列</param>
        /// <returns>変換された時刻。nullの場合はDateTime.MinValueのローカル時刻</returns>
        public static DateTime ToLocalDateTimeOrDefault(string utcTimeString) {

            // Only null falls back to the default; an empty or malformed string still reaches
            // ParseExact and throws FormatException.
            if (utcTimeString == null) {
                return DateTime.MinValue.ToLocalTime();
            }
            return ToLocalDateTime(utcTimeString);
        }

        /// <summary>
        /// UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列を、ローカルタイムに変換します。
        /// </summary>
        /// <param name="utcTimeString">UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列</param>
        /// <returns>変換された時刻</returns>
        /// <exception cref="ArgumentNullException">utcTimeStringがnullのとき</exception>
        public static DateTime ToLocalDateTime(this string utcTimeString) {

            if (utcTimeString == null) {
                throw new ArgumentNullException();
            }
            // ParseExact without styles yields an unspecified kind, which ToLocalTime treats as
            // UTC, so the parsed clock time is shifted by the local offset.
            return DateTime.ParseExact(utcTimeString, MILLISEC_FORMAT, CultureInfo.InvariantCulture).ToLocalTime();
        }

        /// <summary>
        /// UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列を、ローカルタイムに変換します。
        /// </summary>
        /// <param name="utcTimeString">UTC時刻のミリ秒単位を取扱う際のフォーマットの文字列</param>
        /// <returns>変換された時刻</returns>
        public static DateTime FromUTCStringToLocalDateTime(string utcTimeString) {

            if (utcTimeString == null) {
                throw new ArgumentNullException();
            }
            // Same conversion as ToLocalDateTime, but callable without extension syntax.
            return DateTime.ParseExact(utcTimeString, MILLISEC_FORMAT, CultureInfo.InvariantCulture).ToLocalTime();
        }
    }
}
