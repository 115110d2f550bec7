/*
 * Describes one symbol a printer supports and checks data bytes against its allowed-character
 * ranges. Both public checks delegate to InRange. InRange parses a comma-separated list of hex
 * ranges such as "20-7E,0D" and requires every byte to fall inside at least one range.
 */
using System;
using TELRIVIA.MLV5.Common.Printer;

namespace TELRIVIA.MLV5.Common.Printer.Data
{
    /// <summary>
    /// プリンタが対応するシンボル
    /// </summary>
    public class Symbol
    {
        /// <summary>基本情報</summary>
        public SymbolBasic SymbolBasic { get; set; }

        /// <summary>可変長か</summary>
        public bool VariableLength { get; set; }

        /// <summary>使える文字の範囲（16進、"20-7E,0D" の形）</summary>
        public string CharRange { get; set; }

        /// <summary>複合シンボルの合成コンポーネント部で使える文字の範囲</summary>
        public string CharRange2 { get; set; }

        /// <summary>
        /// データ（複合シンボルは1次元部）のすべてのバイトが範囲内か。null は範囲内とします。
        /// </summary>
        public bool InCharRange(byte[] baData, EnumCode128Types eCode128Type)
        {
            // eCode128Type is not consulted; the result depends only on CharRange.
            return InRange(baData, CharRange);
        }

        /// <summary>
        /// 合成コンポーネント部のすべてのバイトが範囲内か。null は範囲内とします。
        /// </summary>
        public bool InCharRange2(byte[] baData)
        {
            return InRange(baData, CharRange2);
        }

        private static bool InRange(byte[] baData, string sRange)
        {
            if (baData == null)
            {
                return true;
            }
            // A null range string is treated as empty, and empty entries are dropped. With no
            // ranges left, any non-empty data fails while an empty array passes.
            string[] aRanges = (sRange ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (byte byValue in baData)
            {
                bool bIn = false;
                foreach (string sItem in aRanges)
                {
                    // A single value such as "0D" has one bound, so low and high both read 13 and
                    // only byte 13 matches. "20-7E" accepts 32 through 126. A bound that is not
                    // hex makes Convert throw FormatException.
                    string[] aBounds = sItem.Split('-');
                    int nLow = Convert.ToInt32(aBounds[0].Trim(), 16);
                    int nHigh = Convert.ToInt32(aBounds[aBounds.Length - 1].Trim(), 16);
                    if (byValue >= nLow && byValue <= nHigh)
                    {
                        bIn = true;
                        break;
                    }
                }
                if (!bIn)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// シンボルの基本情報
    /// </summary>
    public class SymbolBasic
    {
        /// <summary>シンボル種別</summary>
        public EnumSymbolTypes Type { get; set; }
    }

    /// <summary>
    /// Code128 のコードセット
    /// </summary>
    public enum EnumCode128Types
    {
        Default
    }
}
