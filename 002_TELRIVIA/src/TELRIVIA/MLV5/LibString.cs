/*
 * Static string helpers for hex encoding bytes, splitting and joining one delimited record with
 * quote handling, taking the leading run of allowed characters, and resolving relative paths.
 * AnalyzeDelimitedText and MakeSeparatorText are counterparts. With quoting enabled, the same
 * delimiter and quote, and no trimming, splitting the joined text returns the original values,
 * with null read back as an empty string.
 */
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
                // Example: { 0x0A, 0xFF } gives "0AFF", and an empty array gives an empty string.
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
                    // Example with ',' and '"': a,"b,""c""",d gives a | b,"c" | d. The comma
                    // inside quotes stays, and each doubled quote inside quotes becomes one.
                    if (bInQuotes && i + 1 < sText.Length && sText[i + 1] == cQuote)
                    {
                        // 囲み内の連続した囲み文字は1文字
                        oField.Append(cQuote);
                        i++;
                    }
                    else
                    {
                        // An opening or closing quote is dropped rather than kept, so ab"c"d reads
                        // as abcd.
                        bInQuotes = !bInQuotes;
                    }
                }
                else if (c == cDelimiter && !bInQuotes)
                {
                    // Trimming happens after quotes are removed, so a quoted " x " still becomes
                    // "x" when bTrimWhiteSpace is set.
                    oFields.Add(bTrimWhiteSpace ? oField.ToString().Trim() : oField.ToString());
                    oField.Clear();
                }
                else
                {
                    oField.Append(c);
                }
            }
            // The last field is always added, so an empty string gives one empty field and a
            // trailing delimiter gives a trailing empty field.
            oFields.Add(bTrimWhiteSpace ? oField.ToString().Trim() : oField.ToString());

            // An unclosed quote, as in "abc, returns null fields. With bHasFieldsEnclosedInQuotes
            // false, the quote is an ordinary character and this case can't arise.
            sFields = bInQuotes ? null : oFields.ToArray();
            return !bInQuotes;
        }

        /// <summary>
        /// 値を区切り文字で連結した1レコード分の文字列を作成します（AnalyzeDelimitedText の逆）。
        /// </summary>
        /// <param name="oValues">値（null は空文字列）</param>
        /// <param name="cDelimiter">区切り文字</param>
        /// <param name="cQuote">囲み文字</param>
        /// <param name="bHasFieldsEnclosedInQuotes">囲み文字を使うか（false なら値をそのまま連結）</param>
        /// <param name="bAddQuoteMarkAllField">全フィールドを囲むか（false なら区切り文字・囲み文字・改行を含む値だけ）</param>
        public static string MakeSeparatorText(IEnumerable<string> oValues, char cDelimiter, char cQuote, bool bHasFieldsEnclosedInQuotes, bool bAddQuoteMarkAllField)
        {
            StringBuilder oBuilder = new StringBuilder();
            bool bFirst = true;
            foreach (string sValue in oValues)
            {
                if (!bFirst)
                {
                    oBuilder.Append(cDelimiter);
                }
                bFirst = false;

                string sField = sValue ?? string.Empty;
                // Example with ',' and '"', quoting on but not for all fields: the values a, b,c
                // and say "hi" give a,"b,c","say ""hi""". An empty sequence gives "", which
                // AnalyzeDelimitedText reads back as one empty field.
                if (bHasFieldsEnclosedInQuotes && (bAddQuoteMarkAllField || sField.IndexOfAny(new char[] { cDelimiter, cQuote, '\r', '\n' }) >= 0))
                {
                    // 囲み文字は2つ重ねる
                    oBuilder.Append(cQuote);
                    oBuilder.Append(sField.Replace(cQuote.ToString(), new string(cQuote, 2)));
                    oBuilder.Append(cQuote);
                }
                else
                {
                    oBuilder.Append(sField);
                }
            }
            return oBuilder.ToString();
        }

        /// <summary>
        /// 先頭から、指定した文字だけが続く部分を取り出します。
        /// </summary>
        /// <param name="sTarget">対象文字列</param>
        /// <param name="sChars">許可する文字</param>
        /// <returns>先頭の一致部分（先頭が一致しなければ空文字列）</returns>
        public static string SpanIncluding(string sTarget, string sChars)
        {
            for (int i = 0; i < sTarget.Length; i++)
            {
                if (sChars.IndexOf(sTarget[i]) == -1)
                {
                    // Example: "123abc" with "0123456789" gives "123", and "abc" gives an empty
                    // string. A string made only of allowed characters, including an empty one, is
                    // returned whole.
                    if (i == 0)
                    {
                        return string.Empty;
                    }
                    return sTarget.Substring(0, i);
                }
            }
            return sTarget;
        }

        /// <summary>
        /// 相対パスを基準フォルダからの絶対パスにします。
        /// </summary>
        public static string GetRootedPathFromBaseFolder(string sBaseFolder, string sPath)
        {
            // Path.Combine returns sPath unchanged when it is already rooted, and GetFullPath
            // resolves "." and "..", so "C:\data" with "..\x.txt" gives "C:\x.txt".
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(sBaseFolder, sPath));
        }

        /// <summary>
        /// 相対パスを基準ファイルのあるフォルダからの絶対パスにします。
        /// </summary>
        public static string GetRootedPathFromBasePath(string sBaseFilePath, string sPath)
        {
            // Example: "C:\data\a.ini" with "b.txt" gives "C:\data\b.txt".
            return GetRootedPathFromBaseFolder(System.IO.Path.GetDirectoryName(sBaseFilePath), sPath);
        }
    }
}
