/*
 * Reads and writes key=value settings in INI-style text files in managed code, reading the whole
 * file as UTF-8 on every call with no caching. Both public methods find the key through FindKey,
 * which scans the lines once and tracks whether the current section header matches the requested
 * name. Writing changes one line in memory and then rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// INIファイルライブラリ（[セクション] と キー=値 の読み書き）
    /// </summary>
    public static class LibIniFile
    {
        /// <summary>
        /// 整数値を読み込みます。ファイル、セクション、キーが無い場合や数値でない場合は既定値を返します。
        /// </summary>
        public static int GetPrivateProfileInt(string sSection, string sKey, int nDefault, string sFilePath)
        {
            if (!System.IO.File.Exists(sFilePath))
            {
                return nDefault;
            }
            List<string> lstLines = new List<string>(System.IO.File.ReadAllLines(sFilePath, Encoding.UTF8));
            int nIndex = FindKey(lstLines, sSection, sKey, out int nSectionIndex);
            int nValue;
            // The value is everything after the first '=', trimmed. "Count = 12" yields 12, while
            // "Count=abc" or an empty value yields nDefault.
            if (nIndex < 0 || !int.TryParse(lstLines[nIndex].Substring(lstLines[nIndex].IndexOf('=') + 1).Trim(), out nValue))
            {
                return nDefault;
            }
            return nValue;
        }

        /// <summary>
        /// 文字列値を書き込みます。ファイル、セクション、キーが無い場合は追加します。
        /// </summary>
        public static bool WritePrivateProfileString(string sSection, string sKey, string sValue, string sFilePath)
        {
            List<string> lstLines = System.IO.File.Exists(sFilePath) ? new List<string>(System.IO.File.ReadAllLines(sFilePath, Encoding.UTF8)) : new List<string>();
            int nIndex = FindKey(lstLines, sSection, sKey, out int nSectionIndex);
            string sLine = sKey + "=" + sValue;
            if (nIndex >= 0)
            {
                lstLines[nIndex] = sLine;
            }
            else if (nSectionIndex >= 0)
            {
                // A missing key in an existing section goes directly under that section's header
                // line, ahead of the section's existing keys.
                lstLines.Insert(nSectionIndex + 1, sLine);
            }
            else
            {
                // With neither key nor section present, a new header and the line are appended at
                // the end of the file; a missing file is created this way.
                lstLines.Add("[" + sSection + "]");
                lstLines.Add(sLine);
            }
            System.IO.File.WriteAllLines(sFilePath, lstLines, Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// キーの行番号を探します（無ければ -1）。セクション行の番号も返します（無ければ -1）。
        /// </summary>
        private static int FindKey(List<string> lstLines, string sSection, string sKey, out int nSectionIndex)
        {
            nSectionIndex = -1;
            bool bInSection = false;
            for (int i = 0; i < lstLines.Count; i++)
            {
                string sLine = lstLines[i].Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    // Section names and keys are compared trimmed and case-insensitively, so "[
                    // main ]" matches "Main". A header with any other name ends the section, and
                    // the first matching key line wins.
                    bInSection = string.Equals(sLine.Substring(1, sLine.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                    {
                        nSectionIndex = i;
                    }
                }
                else if (bInSection && sLine.Contains("=")
                    && string.Equals(sLine.Substring(0, sLine.IndexOf('=')).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
