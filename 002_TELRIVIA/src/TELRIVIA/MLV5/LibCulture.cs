/*
 * Pins one fixed culture, ja-JP, by name and as a CultureInfo, so formatting and parsing that use
 * it don't follow the current thread's culture. GetCultureInfo hands back a cached, read-only
 * instance.
 */
using System.Globalization;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// ML の既定カルチャ。製品のテキストとリソースは日本語で、ja-JP は小数点に '.'、日付区切りに '/' を使う。
    /// </summary>
    public static class LibCulture
    {
        private const string MLDefaultCultureName = "ja-JP";

        /// <summary>ML の既定カルチャ名を取得する</summary>
        public static string GetMLDefaultCultureName()
        {
            return MLDefaultCultureName;
        }

        /// <summary>ML の既定カルチャを取得する</summary>
        public static CultureInfo GetMLDefaultCulture()
        {
            return CultureInfo.GetCultureInfo(MLDefaultCultureName);
        }
    }
}
