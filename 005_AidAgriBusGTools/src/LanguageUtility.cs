/*
 * Maps the device's default locale language code to one of five supported languages and falls back
 * to English for anything else.
 */
namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Androidのデフォルト言語コードを元に以下判定
    /// </summary>
    public class LanguageUtility
    {
        /// <summary>
        /// Member order fixes the numeric values 0 to 4 shown beside each name.
        /// </summary>
        public enum Language
        {
            en,     // 0: 英語
            ja,     // 1: 日本語
            pl,     // 2: ポーランド語
            pt,     // 3: ポルトガル語
            ru     // 4: ロシア語
        }

        public static Language GetLanguage()
        {
            // A code outside the list, such as "de", matches none of the checks below and so
            // yields en.
            string language = Java.Util.Locale.Default.Language;

            if (string.IsNullOrEmpty(language))
            {
                return Language.en;
            }
            else if (language == "en")
            {
                return Language.en;
            }
            else if (language == "ja")
            {
                return Language.ja;
            }
            else if (language == "pl")
            {
                return Language.pl;
            }
            else if (language == "pt")
            {
                return Language.pt;
            }
            else if (language == "ru")
            {
                return Language.ru;
            }
            
            return Language.en;
        }

    }
}
