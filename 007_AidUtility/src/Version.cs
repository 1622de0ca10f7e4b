/*
 * Parses version strings of the form major.minor.build, optionally followed by lowercase letters,
 * into numeric parts and orders them. A string that does not match leaves the object marked
 * invalid, with every number set to -1.
 */
using System;
using System.Text.RegularExpressions;

namespace Aid.Utility {

    /// <summary>
    /// Versionを操作します。
    /// </summary>
    public class Version : IComparable<Version> {

        /// <summary>
        /// バージョンデータが有効かどうか
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// メジャーバージョン
        /// </summary>
        public int Major { get; set; }

        /// <summary>
        /// マイナーバージョン
        /// </summary>
        public int Minor { get; set; }

        /// <summary>
        /// ビルドバージョン
        /// </summary>
        public int Build { get; set; }

        /// <summary>
        /// 追加のバージョン情報
        /// </summary>
        public string Extra { get; set; } = string.Empty;

        /// <summary>
        /// Versionを生成します。
        /// </summary>
        /// <param name="versionString">バージョンを示す文字列</param>
        public Version(string versionString) {
            Decode(versionString);
        }

        /// <summary>
        /// バージョンを読み込みます。
        /// </summary>
        /// <param name="versionString">バージョンを示す文字列</param>
        public void Decode(string versionString) {

            // The pattern is anchored only at the start, so trailing text after the letters is
            // ignored: "1.2.3beta-rc" gives 1, 2, 3 and "beta".
            Match match = Regex.Match(versionString, @"^([0-9]+)[.]([0-9]+)[.]([0-9]+)([a-z]*)");

            if (!match.Success || match.Groups.Count != 5) {

                IsValid = false;
                Major = -1;
                Minor = -1;
                Build = -1;
                Extra = string.Empty;

            } else {

                IsValid = true;
                // Convert.ToInt32 throws OverflowException for a digit run beyond the int range.
                Major = Convert.ToInt32(match.Groups[1].Value);
                Minor = Convert.ToInt32(match.Groups[2].Value);
                Build = Convert.ToInt32(match.Groups[3].Value);
                Extra = match.Groups[4].Value;
            }
        }

        /// <summary>
        /// 文字列化します。
        /// </summary>
        public override string ToString() {

            return $"{Major}.{Minor}.{Build}{Extra}";
        }

        /// <summary>
        /// 値の比較により順番付けを行います。(新: -1, 同じ: 0, 旧: 1)
        /// </summary>
        /// <param name="other">比較対象</param>
        /// <returns>比較結果(新: -1, 同じ: 0, 旧: 1)</returns>
        public int CompareTo(Version? other) {

            // Subtracts this from other, so a newer other gives a positive result and this sorts
            // after it; ascending sorts therefore list the newest version first. Extra is not
            // compared, and an invalid version, with its parts at -1, sorts after every valid one.
            int resultMajor = other!.Major - Major;
            int resultMinor = other.Minor - Minor;
            int resultBuild = other.Build - Build;

            if (resultMajor != 0) {
                return Math.Sign(resultMajor);
            }

            if (resultMinor != 0) {
                return Math.Sign(resultMinor);
            }

            if (resultBuild != 0) {
                return Math.Sign(resultBuild);
            }
            return 0;
        }

        public static Version NotValid() { 

            // An empty string fails the pattern, which gives an invalid instance.
            return new Version(string.Empty);
        }
    }
}
