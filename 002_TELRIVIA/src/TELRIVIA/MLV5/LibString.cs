using System;
using System.Collections.Generic;
using System.Text;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// 文字列ライブラリ
    /// </summary>
    public static class LibString
    {
        /// <summary>
        /// バイト配列を16進文字列（1バイトにつき大文字2桁、区切りなし）に変換します。
        /// </summary>
        public static string ToHexStringFromBytes(byte[] byData)
        {
            StringBuilder oBuilder = new StringBuilder();
            foreach (byte byValue in byData)
            {
                oBuilder.Append(byValue.ToString("X2"));
            }
            return oBuilder.ToString();
        }

        /// <summary>
        /// 区切り文字で区切られた1レコード分の文字列をフィールドに分割します。
        /// </summary>
        /// <param name="sText">対象文字列</param>
        /// <param name="cDelimiter">区切り文字</param>
        /// <param name="cQuote">囲み文字</param>
        /// <param name="bHasFieldsEnclosedInQuotes">囲み文字を解釈するか</param>
        /// <param name="bTrimWhiteSpace">フィールド前後の空白を除くか</param>
        /// <param name="sFields">分割結果</param>
        /// <returns>囲み文字が閉じていなければ false（次の行を連結して再試行）</returns>
        public static bool AnalyzeDelimitedText(string sText, char cDelimiter, char cQuote, bool bHasFieldsEnclosedInQuotes, bool bTrimWhiteSpace, out string[] sFields)
        {
            List<string> oFields = new List<string>();
            StringBuilder oField = new StringBuilder();
            bool bInQuotes = false;

            for (int i = 0; i < sText.Length; i++)
            {
                char c = sText[i];
                if (bHasFieldsEnclosedInQuotes && c == cQuote)
                {
                    if (bInQuotes && i + 1 < sText.Length && sText[i + 1] == cQuote)
                    {
                        // 囲み内の連続した囲み文字は1文字
                        oField.Append(cQuote);
                        i++;
                    }
                    else
                    {
                        bInQuotes = !bInQuotes;
                    }
                }
                else if (c == cDelimiter && !bInQuotes)
                {
                    oFields.Add(bTrimWhiteSpace ? oField.ToString().Trim() : oField.ToString());
                    oField.Clear();
                }
                else
                {
                    oField.Append(c);
                }
            }
            oFields.Add(bTrimWhiteSpace ? oField.ToString().Trim() : oField.ToString());

            sFields = bInQuotes ? null : oFields.ToArray();
            return !bInQuotes;
        }
    }
}
