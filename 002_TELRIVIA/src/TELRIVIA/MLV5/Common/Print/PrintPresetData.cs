using System.Collections.Generic;
using TELRIVIA.MLV5.Common.File.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷プリセット（レコードごとのソーティング／カット指定）。コンポーネントの印刷では使いません。
    /// </summary>
    public class PrintPresetData
    {
        /// <summary>レコード順の指定</summary>
        public List<PrintPresetItem> Items { get; set; } = new List<PrintPresetItem>();

        /// <summary>
        /// 範囲内の nIndex 番目（0から）のレコードの指定を返します。指定がなければ Disable と 0 です。
        /// </summary>
        public void GetSortingMarkCutType(EnumDeviceType eDeviceType, int nIndex, out EnumSortingMarkCutType eSortingMarkCutType, out int nPrintNumber)
        {
            eSortingMarkCutType = EnumSortingMarkCutType.Disable;
            nPrintNumber = 0;
            if (nIndex >= 0 && nIndex < Items.Count)
            {
                eSortingMarkCutType = Items[nIndex].SortingMarkCutType;
                nPrintNumber = Items[nIndex].PrintNumber;
            }
        }
    }

    /// <summary>
    /// 1レコード分のソーティング／カット指定
    /// </summary>
    public class PrintPresetItem
    {
        public EnumSortingMarkCutType SortingMarkCutType { get; set; }

        public int PrintNumber { get; set; }
    }
}
