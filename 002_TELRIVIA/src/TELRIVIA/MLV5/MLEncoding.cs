/*
 * Holds an Encoding looked up by name, plus a test that a string has only ASCII letters and
 * digits.
 */
using System.Text;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// プリンタとやり取りする文字列の文字コード
    /// </summary>
    public class MLEncoding
    {
        /// <summary>
        /// 文字コード名（"Shift_JIS" など）から作成します。
        /// </summary>
        public MLEncoding(string sEncodingName)
        {
            // An unknown encoding name throws here, at construction.
            Encoding = Encoding.GetEncoding(sEncodingName);
        }

        /// <summary>
        /// 文字コード
        /// </summary>
        public Encoding Encoding { get; private set; }

        /// <summary>
        /// すべての文字が半角英数字（0-9, A-Z, a-z）かどうか
        /// </summary>
        public bool IsNumericAlpha(string sValue)
        {
            foreach (char c in sValue)
            {
                // Full-width letters and digits fail this test, so "ＡＢ１" gives false.
                if (!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')))
                {
                    return false;
                }
            }
            // An empty string has nothing to fail, so it gives true.
            return true;
        }
    }
}
