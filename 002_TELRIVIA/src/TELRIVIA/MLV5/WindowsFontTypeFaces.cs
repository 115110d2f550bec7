/*
 * Holds process-wide font defaults in static properties. Setting fills them all at once and other
 * code reads them. Until Setting runs, the names are empty strings and the sizes are zero, which
 * both mean "not specified".
 */
namespace TELRIVIA.MLV5
{
    /// <summary>
    /// 描画で使う Windows フォントの既定値。空文字列と 0 は「指定なし」。
    /// </summary>
    public static class WindowsFontTypeFaces
    {
        public static string CultureName { get; private set; } = string.Empty;
        public static string DefaultFontName { get; private set; } = string.Empty;
        public static double DefaultFontSize { get; private set; }
        public static string SecondFontName { get; private set; } = string.Empty;
        public static double SecondFontSize { get; private set; }
        public static bool IsEnableFallBackFont { get; private set; }

        /// <summary>
        /// 既定値を設定する
        /// </summary>
        public static void Setting(string sCultureName, string sFontName, double dFontSize, string sSecondFontName, double dSecondFontSize, bool bIsEnableFallBackFont)
        {
            // Null names are stored as empty strings, so readers never see null.
            CultureName = sCultureName ?? string.Empty;
            DefaultFontName = sFontName ?? string.Empty;
            // Sizes are stored as given, with no range check.
            DefaultFontSize = dFontSize;
            SecondFontName = sSecondFontName ?? string.Empty;
            SecondFontSize = dSecondFontSize;
            IsEnableFallBackFont = bIsEnableFallBackFont;
        }
    }
}
