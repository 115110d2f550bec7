/*
 * Reads and writes the fixed 14 leading columns of a print record as integers, and holds a total
 * print count for each split. The constructor parses selected columns from a string array, and
 * callers then adjust the properties. SetField writes the values back into the same positions,
 * leaving the other leading columns and the variable data untouched.
 */
namespace TELRIVIA.MLV5.Common.Record.Data
{
    /// <summary>
    /// 印刷レコードの先頭14列（レコードの制御情報）。15列目からが変数のデータです。
    /// 列: 0 レコード番号, 1 ページ, 2 行, 3 印字枚数, 4 カットポーズ枚数, 5 ソートマーク,
    /// 6 カット, 7 ヘッドレイアウト, 8 テールレイアウト, 9 総印字枚数, 10～13 予備
    /// </summary>
    public class RecordHead
    {
        /// <summary>先頭の列数</summary>
        public const int FieldCount = 14;

        /// <summary>
        /// Columns 1 and 2 (page, row) and 10 to 13 have no index here, so they are neither read
        /// nor written back.
        /// </summary>
        private const int RecordNumIndex = 0;
        private const int PrintQtyIndex = 3;
        private const int CutQtyIndex = 4;
        private const int SortTypeIndex = 5;
        private const int CutTypeIndex = 6;
        private const int HeadLayoutIndex = 7;
        private const int TailLayoutIndex = 8;
        private const int TotalPrintQtyIndex = 9;

        /// <summary>
        /// レコードの列から読み込みます（数値でない列は 0）。
        /// </summary>
        public RecordHead(string[] aFields)
        {
            // aFields needs at least 10 elements, because index 9 is read; a shorter array throws
            // IndexOutOfRangeException.
            RecordNum = ToInt(aFields[RecordNumIndex]);
            PrintQty = ToInt(aFields[PrintQtyIndex]);
            CutQty = ToInt(aFields[CutQtyIndex]);
            SortType = ToInt(aFields[SortTypeIndex]);
            CutType = ToInt(aFields[CutTypeIndex]);
            HeadLayout = ToInt(aFields[HeadLayoutIndex]);
            TailLayout = ToInt(aFields[TailLayoutIndex]);
            TotalPrintQty = ToInt(aFields[TotalPrintQtyIndex]);
        }

        /// <summary>レコード番号</summary>
        public int RecordNum { get; set; }

        /// <summary>印字枚数</summary>
        public int PrintQty { get; set; }

        /// <summary>カットポーズ枚数（この枚数ごとにレコードを分けます）</summary>
        public int CutQty { get; set; }

        /// <summary>ソートマーク（0 なし、1 あり、2 設定による（Enable））</summary>
        public int SortType { get; set; }

        /// <summary>カット（0 なし、1 あり、2 設定による（Enable））</summary>
        public int CutType { get; set; }

        /// <summary>ヘッドレイアウトの番号（0 は出力しない）</summary>
        public int HeadLayout { get; set; }

        /// <summary>テールレイアウトの番号（0 は出力しない）</summary>
        public int TailLayout { get; set; }

        /// <summary>総印字枚数</summary>
        public int TotalPrintQty { get; set; }

        /// <summary>
        /// 値をレコードの列に書き戻します。
        /// </summary>
        public void SetField(string[] aFields)
        {
            // Values are written as plain decimal strings, so a column that held " 5" or "abc"
            // comes back as "5" or "0".
            aFields[RecordNumIndex] = RecordNum.ToString();
            aFields[PrintQtyIndex] = PrintQty.ToString();
            aFields[CutQtyIndex] = CutQty.ToString();
            aFields[SortTypeIndex] = SortType.ToString();
            aFields[CutTypeIndex] = CutType.ToString();
            aFields[HeadLayoutIndex] = HeadLayout.ToString();
            aFields[TailLayoutIndex] = TailLayout.ToString();
            aFields[TotalPrintQtyIndex] = TotalPrintQty.ToString();
        }

        private static int ToInt(string sValue)
        {
            int nValue;
            // TryParse leaves 0 on failure, so null, empty, non-numeric or out-of-Int32-range text
            // reads as 0 instead of throwing.
            int.TryParse(sValue, out nValue);
            return nValue;
        }
    }

    /// <summary>
    /// 区切り（テール）ごとの総印字枚数
    /// </summary>
    public class TotalQtyInfo
    {
        /// <summary>
        /// Pairs the last output record number of a split with that split's total count; neither
        /// value can change after construction.
        /// </summary>
        public TotalQtyInfo(int nRec, int nTotalQty)
        {
            Rec = nRec;
            TotaltQty = nTotalQty;
        }

        /// <summary>区切りの最後の出力レコード番号</summary>
        public int Rec { get; private set; }

        /// <summary>総印字枚数</summary>
        public int TotaltQty { get; private set; }
    }
}
