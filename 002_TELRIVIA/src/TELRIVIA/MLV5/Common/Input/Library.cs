/*
 * Turns a layout's input items into the ordered column list of print data, counts header columns
 * against row columns, and parses a print count.
 */
using System.Collections.Generic;
using System.Linq;
using TELRIVIA.MLV5.Common.Input.Data;

namespace TELRIVIA.MLV5.Common.Input
{
    /// <summary>
    /// 入力ライブラリ
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// 印字データの列になる入力項目（入力と印字枚数）を InputOrder 順に取得します。
        /// </summary>
        public static List<Data.Input> CreateInputDataFieldInfos(ArrayOfInput oInputObjects)
        {
            // OrderBy is stable, so items sharing an InputOrder keep their list order. For
            // example, items A, B, C with orders 2, 1, 1 come out as B, C, A.
            return oInputObjects
                .Where(oInput => oInput.InputObjectType == EnumInputObjectType.Input || oInput.InputObjectType == EnumInputObjectType.PrintNumber)
                .OrderBy(oInput => oInput.InputOrder)
                .ToList();
        }

        /// <summary>
        /// 列をヘッダーの項目と行の項目に分けて数えます。
        /// </summary>
        public static void ParseFieldInfos(List<Data.Input> oFieldInfos, out int nHeaderCount, out int nRowCount)
        {
            nRowCount = oFieldInfos.Count(oInput => oInput.IsRow);
            // The header count is the remainder. For example, 5 columns with 2 marked IsRow give 3
            // header columns.
            nHeaderCount = oFieldInfos.Count - nRowCount;
        }

        /// <summary>
        /// 印字枚数を解析します（解析できなければ 0）。
        /// </summary>
        public static bool TryParsePrintQuantity(string sValue, out int nQuantity)
        {
            // int.TryParse uses the current culture and allows surrounding spaces and a sign, so "
            // -3 " parses to -3 and returns true. On failure it sets 0.
            return int.TryParse(sValue, out nQuantity);
        }
    }
}
