using TELRIVIA.MLV5.Common.File.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷プリセット（レコードごとのソーティング／カット指定）。コンポーネントの印刷では使いません。
    /// </summary>
    public class PrintPresetData
    {
        /// <summary>
        /// 範囲内の nIndex 番目（0から）のレコードの指定を返します。指定がなければ Disable と 0 です。
        /// </summary>
        public void GetSortingMarkCutType(EnumDeviceType eDeviceType, int nIndex, out EnumSortingMarkCutType eSortingMarkCutType, out int nPrintNumber)
        {
            eSortingMarkCutType = EnumSortingMarkCutType.Disable;
            nPrintNumber = 0;
        }
    }
}
